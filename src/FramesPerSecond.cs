using UnityEngine;

// Measures the frame rate over each updateInterval of real time; readFPS holds the last reading.
public class FramesPerSecond : MonoBehaviour
{
	public float updateInterval = 0.5f;
	[HideInInspector]
	public float readFPS = 30f;

	private float timeLeft;
	private int frames = 0;

	void Start()
	{
		timeLeft = updateInterval;
	}

	void Update()
	{
		timeLeft -= Time.unscaledDeltaTime;
		++frames;

		if (timeLeft <= 0)
		{
			readFPS = frames / (updateInterval - timeLeft);
			timeLeft = updateInterval;
			frames = 0;
		}
	}
}
