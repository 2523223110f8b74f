/*
 * Relays this renderer's became-visible and became-invisible callbacks to the parent object, where
 * no receiver is required.
 */
using UnityEngine;

public class SendVisibilityMessagesToParent : MonoBehaviour
{
    void OnBecameVisible() 
    {
		transform.parent.SendMessage ("OnBecameVisible",SendMessageOptions.DontRequireReceiver);
    }
    
    void OnBecameInvisible() 
    {
		transform.parent.SendMessage ("OnBecameInvisible",SendMessageOptions.DontRequireReceiver);
    }   
}
