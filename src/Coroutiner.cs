/*
 * Runs an IEnumerator as a Unity coroutine for code that has no MonoBehaviour of its own. Each
 * StartCoroutine call creates a new "Coroutiner" GameObject with a CoroutinerInstance. That
 * instance asks to survive scene loads, runs the work inside DestroyWhenComplete, and destroys its
 * own GameObject once the work ends.
 */
using System.Collections;
using UnityEngine;

public class Coroutiner {
    public static Coroutine StartCoroutine (IEnumerator iterationResult) {
        GameObject cInstanceParent = new GameObject("Coroutiner");
        CoroutinerInstance cInstance = 
            cInstanceParent.AddComponent(typeof(CoroutinerInstance))
             as CoroutinerInstance;
        return cInstance.ProcessWork(iterationResult);
    }
}

public class CoroutinerInstance : MonoBehaviour {
    void Awake () {
        GameObject.DontDestroyOnLoad(this);
    }

    //ProcessWork runs the IEnumerator and returns its Coroutine
    public Coroutine ProcessWork (IEnumerator iterationResult) {
        return StartCoroutine(DestroyWhenComplete(iterationResult));
    }

    //Destroy the CoroutinerInstance after our IEnumerator completes
    public IEnumerator DestroyWhenComplete (
        IEnumerator iterationResult) {
        // Yielding the nested coroutine suspends here until the wrapped enumerator finishes, so
        // Destroy runs only after the work is done.
        yield return StartCoroutine(iterationResult);
        GameObject.Destroy(gameObject);
    }
}
