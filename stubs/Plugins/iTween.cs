// Stand-in for iTween (Pixelplacement): tweens position, scale, colour and values over game time, calls onupdate/oncomplete by name.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
	static GameObject cameraFade;

	Hashtable args;
	string type, method;
	float time, delay, wait, run;
	bool realTime, pingPong, reverse, stopped;
	Action<float> apply;

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move", "to"); }
	public static void MoveAdd(GameObject target, Vector3 amount, float time) { Launch(target, new Hashtable { { "amount", amount }, { "time", time } }, "move", "add"); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale", "to"); }
	public static void ScaleTo(GameObject target, Vector3 scale, float time) { Launch(target, new Hashtable { { "scale", scale }, { "time", time } }, "scale", "to"); }
	public static void ColorTo(GameObject target, Hashtable args) { Launch(target, args, "color", "to"); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "value", "to"); }

	public static void Stop(GameObject target)
	{
		foreach (iTween t in target.GetComponents<iTween>()) t.Dispose();
	}

	public static void StopByName(GameObject target, string name)
	{
		foreach (iTween t in target.GetComponents<iTween>()) if ((string)t.args["name"] == name) t.Dispose();
	}

	public static GameObject CameraFadeAdd(Texture2D texture, int depth)
	{
		if (cameraFade) return null;
		cameraFade = new GameObject("iTween Camera Fade");
		cameraFade.transform.position = new Vector3(0.5f, 0.5f, depth);
		GUITexture gt = cameraFade.AddComponent<GUITexture>();
		gt.texture = texture;
		gt.color = new Color(0.5f, 0.5f, 0.5f, 0f);
		return cameraFade;
	}

	static void Launch(GameObject target, Hashtable args, string type, string method)
	{
		args = (Hashtable)args.Clone();
		if (type != "value")
		{
			foreach (iTween t in target.GetComponents<iTween>())
			{
				if (t.stopped || t.type != type || t.method != method) continue;
				if (Same(t.args, args)) return;
				t.Dispose();
			}
		}
		iTween tw = target.AddComponent<iTween>();
		tw.args = args;
		tw.type = type;
		tw.method = method;
		tw.time = Num(args, "time", 1f);
		tw.delay = tw.wait = Num(args, "delay", 0f);
		tw.realTime = args.Contains("ignoretimescale") && (bool)args["ignoretimescale"];
		// Only "pingPong" repeats; "loop" plays once here, unlike iTween, which restarts it.
		tw.pingPong = (args["looptype"] as string) == "pingPong";
	}

	static bool Same(Hashtable a, Hashtable b)
	{
		if (a.Count != b.Count) return false;
		foreach (DictionaryEntry e in b) if (!a.Contains(e.Key) || !Equals(a[e.Key], e.Value)) return false;
		return true;
	}

	static float Num(Hashtable args, string key, float def) { return args.Contains(key) ? Convert.ToSingle(args[key]) : def; }

	static Color Mix(Color a, Color b, float k) { return new Color(a.r + (b.r - a.r) * k, a.g + (b.g - a.g) * k, a.b + (b.b - a.b) * k, a.a + (b.a - a.a) * k); }

	static Vector3 Mix(Vector3 a, Vector3 b, float k) { return a + (b - a) * k; }

	float Ease(float p)
	{
		if (p <= 0f) return 0f;
		if (p >= 1f) return 1f;
		// Only these three curves are shaped; any other ease name runs linear here, while iTween
		// itself has many more curves.
		switch (args.Contains("easetype") ? args["easetype"].ToString() : "easeOutExpo")
		{
			case "easeInExpo": return Mathf.Pow(2f, 10f * (p - 1f));
			case "easeOutExpo": return 1f - Mathf.Pow(2f, -10f * p);
			case "easeOutQuad": return -p * (p - 2f);
			default: return p;
		}
	}

	void Begin()
	{
		Transform tr = transform;
		bool local = args.Contains("islocal") && (bool)args["islocal"];
		switch (type + method)
		{
			case "moveto":
				// Reads only a "position" entry; iTween's "x", "y", "z" and path keys are not read
				// here.
				Vector3 p0 = local ? tr.localPosition : tr.position, p1 = (Vector3)args["position"];
				apply = k => { if (local) tr.localPosition = Mix(p0, p1, k); else tr.position = Mix(p0, p1, k); };
				break;
			case "moveadd":
				Vector3 amount = (Vector3)args["amount"], done = Vector3.zero;
				apply = k => { Vector3 now = amount * k; tr.Translate(now - done); done = now; };
				break;
			case "scaleto":
				Vector3 s0 = tr.localScale, s1 = (Vector3)args["scale"];
				apply = k => tr.localScale = Mix(s0, s1, k);
				break;
			case "colorto":
				List<Action<float>> sets = new List<Action<float>>();
				GUITexture gt = GetComponent<GUITexture>();
				if (gt != null) { Color c0 = gt.color, c1 = ColorTarget(c0); sets.Add(k => gt.color = Mix(c0, c1, k)); }
				foreach (Renderer r in GetComponentsInChildren<Renderer>())
				{
					Renderer rr = r;
					Color c0 = rr.material.color, c1 = ColorTarget(c0);
					sets.Add(k => rr.material.color = Mix(c0, c1, k));
				}
				apply = k => { foreach (Action<float> set in sets) set(k); };
				break;
			default:
				object from = args["from"], to = args["to"];
				if (from is Color) apply = k => args["onupdateparams"] = Mix((Color)from, (Color)to, k);
				else { float f0 = Convert.ToSingle(from), f1 = Convert.ToSingle(to); apply = k => args["onupdateparams"] = f0 + (f1 - f0) * k; }
				break;
		}
	}

	/// <summary>
	/// Only the alpha key "a" is read; iTween itself also takes "color" and "r", "g", "b" targets.
	/// </summary>
	Color ColorTarget(Color c) { return new Color(c.r, c.g, c.b, Num(args, "a", c.a)); }

	void Update()
	{
		if (stopped) return;
		float dt = realTime ? Time.unscaledDeltaTime : Time.deltaTime;
		if (wait > 0f) { wait -= dt; return; }
		if (apply == null) Begin();
		if (run < time)
		{
			apply(Ease(reverse ? 1f - run / time : run / time));
			Call("onupdate");
			run += dt;
			return;
		}
		apply(reverse ? 0f : 1f);
		if (type == "value") Call("onupdate");
		if (pingPong) { reverse = !reverse; run = 0f; wait = delay; }
		else Dispose();
		Call("oncomplete");
	}

	void Call(string kind)
	{
		string name = args[kind] as string;
		if (name == null) return;
		GameObject target = args.Contains(kind + "target") ? (GameObject)args[kind + "target"] : gameObject;
		target.SendMessage(name, args[kind + "params"], SendMessageOptions.DontRequireReceiver);
	}

	void Dispose()
	{
		stopped = true;
		Destroy(this);
	}
}
