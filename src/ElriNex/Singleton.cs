using System.Linq.Expressions;
using UnityEngine;

namespace ElriNex
{
    /// <summary>
    /// Generic singleton derived classes.  Note that the singleton pattern should NEVER be used
    /// for classes that own state involved in gameplay and that could persist across various
    /// game setups!  Generally, appropriate usecases for singletons include only "service" classes
    /// that must have a single unique instance to extend the class's functionality as mixin-ish
    /// "add ons," utility classes that only contain static methods of some sort, and data
    /// managers for systems that are never expected to have multiple copies of state.
    /// </summary>
    /// <typeparam name="T">Derived type</typeparam>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        /// <summary>
        /// Each closed type Singleton&lt;T&gt; has its own static field, so every T caches
        /// separately.
        /// </summary>
        protected static T instance;
        /// <summary>
        /// Get the singleton instance.  If this attempts to get the instance
        /// from a intially undefined or reset singleton and an instance of T exists in
        /// the scene, it will return the T found in the scene.  Accessing this property
        /// when no instance of T exists in the current scene and the singleton isn't
        /// defined already will result in a Debug.LogError warning.
        /// </summary>
        /// <value>The instance.</value>
        public static T Instance
        {
            get
            {
                // UnityEngine.Object's == treats a destroyed object as null, so a cached instance
                // from an unloaded scene causes a fresh search.
                if (instance == null)
                {
                    // The search result is cached, so later reads skip the scene lookup until that
                    // object is destroyed.
                    instance = (T) FindObjectOfType(typeof(T));
                
                    // After logging, null is still returned, so callers must handle a missing
                    // instance.
                    if (instance == null)
                        Debug.LogError("Singleton::Instance_get - An instance of " + typeof(T) +
                            " is needed in the scene, but there is none.");
                }
            
                return instance;
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether there is an instance of this class.
        /// Based on the flawed assumption that instance fields in derived classes
        /// will set themselves back to null with each new scene.
        /// </summary>
        /// <value><c>true</c> if an instance of this class exists; otherwise, <c>false</c>.</value>
        public static bool Exists
        {
            get {
                // Exists neither caches what it finds nor logs, so it searches the scene on each
                // call while instance is unset.
                if (instance != null)
                    return true;
                
                // Still make sure here of course
                if (FindObjectOfType(typeof(T)) != null)
                    return true;
                
                return false;
            }
        }
    }
}
