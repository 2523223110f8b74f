using UnityEngine;

// Full-screen glow image effect of the main camera; menus tint it.
public class GlowEffect : MonoBehaviour
{
	public Color glowTint = new Color(1, 1, 1, 0);
}
