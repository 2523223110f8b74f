/*
 * Shows a floating, coloured text label over a soldier and then destroys it. StartAnimation moves
 * the root to the soldier and starts three iTween animations on textObject: a local move along Z
 * to animationPosZ, a linear scale from 0.18 to 0.3, and an alpha fade to zero that begins after
 * textHideDelay. Update keeps the root on the soldier's shadow position while the soldier is
 * neither dead nor fainted, or always when followDeadSoldier is set. When the move completes, its
 * callback destroys the whole object.
 */
using System;
using System.Collections;
using UnityEngine;

public class PickupTextController : MonoBehaviour
{
	public GameObject textObject;
	public Color textColor;
	public float animationTime = 1f;
	public float animationPosZ = 4.5f;
	public float textHideDelay = 0.3f;
	public bool followDeadSoldier = false;
	FenvizoSoldier targetSoldier;

	public void StartAnimation(FenvizoSoldier target)
	{
		targetSoldier = target;
		transform.position = targetSoldier.gameObject.transform.position;

		//text init 
		float yPosition = 0.8f;
		textObject.transform.localPosition = new Vector3(0, yPosition, 1);
		
		//position
		Hashtable ht = new Hashtable ();
		ht.Add ("position", new Vector3(0, yPosition, animationPosZ));
		// The extra 0.1 s makes the move end after the scale and the fade, whose delay plus
		// duration also sums to animationTime, so MoveAnimationCompleted runs last.
		ht.Add ("time", animationTime + 0.1f);
		ht.Add ("islocal", true);
		ht.Add ("easetype", "linear");
		ht.Add ("oncompletetarget", this.gameObject);
		ht.Add ("oncomplete", "MoveAnimationCompleted");
		iTween.MoveTo (textObject, ht); 

		//transform
		float startTextScale = 0.18f;
		textObject.transform.localScale = new Vector3(startTextScale,startTextScale,startTextScale);
		
		float endTextScale = 0.3f;
		ht = new Hashtable ();
		ht.Add ("scale", new Vector3(endTextScale,endTextScale,endTextScale));
		ht.Add ("time", animationTime);
		ht.Add ("islocal", true);
		ht.Add ("easetype", "linear");
		iTween.ScaleTo (textObject, ht);
				
		//fade
		ht = new Hashtable ();
		ht.Add ("a", 0f);
		// The fade covers the span from textHideDelay to animationTime; with the defaults of 0.3
		// and 1 it lasts 0.7 s.
		ht.Add ("time", animationTime - textHideDelay);
		ht.Add ("delay", textHideDelay);
		ht.Add ("easetype", "easeInExpo");
		iTween.ColorTo (textObject, ht);
	}

	void Start ()
	{
		textObject.GetComponent<Renderer>().material.color = textColor;
	}

	void Update ()
	{
		if (targetSoldier && (followDeadSoldier || !targetSoldier.IsDead() && !targetSoldier.IsFainted())) {
			transform.position = targetSoldier.GetShadowPosition();
		}
	}
	
	public void SetText(String text)
	{
		TextMesh textMesh = textObject.GetComponent<TextMesh>();
		textMesh.text = text;
	}
	
	public void MoveAnimationCompleted()
	{
		Destroy(gameObject);
	}

}
