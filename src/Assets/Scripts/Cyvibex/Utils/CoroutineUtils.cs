/*
 * Runs a coroutine step by step and reports to a callback: the exception raised by MoveNext or
 * Current, or null when the iterator ends normally.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Cyvibex.Utils
{
    public static class CoroutineUtils
    {
        public static Coroutine StartThrowingCoroutine(this MonoBehaviour monoBehaviour, IEnumerator enumerator,
                                                       Action<Exception> done)
        {
            return monoBehaviour.StartCoroutine(RunThrowingIterator(enumerator, done));
        }

        public static IEnumerator RunThrowingIterator(IEnumerator enumerator, Action<Exception> done)
        {
            while (true)
            {
                //Move to and return the next item.
                object current;
                // C# forbids yield return inside a try with a catch, so the item is captured here
                // and yielded below, outside the try.
                try
                {
                    if (!enumerator.MoveNext())
                        break;

                    current = enumerator.Current;
                }
                catch (Exception ex)
                {
                    // After an exception the coroutine stops, and done is not called again with
                    // null.
                    done(ex);
                    yield break;
                }

                yield return current;
            }

            done(null);
        }
    }
}
