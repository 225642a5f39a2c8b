/*
 * Exposes non-generic sequences and enumerators as typed ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ComponentPro.Security.Certificates
{
    internal class IteratorReferenceType
    {
        /// <summary>
        /// Forwards MoveNext and Reset and casts Current to T on every read, so a mismatched item
        /// throws only when read.
        /// </summary>
        class InternalIEnumerator<T> : IEnumerator<T>
        {
            private readonly IEnumerator enumerator;

            public InternalIEnumerator(IEnumerator source)
            {
                enumerator = source;
            }

            #region Implementation of IDisposable

            /// <summary>
            /// Does nothing, so disposing the wrapper leaves the source enumerator as it was.
            /// </summary>
            public void Dispose()
            {
                
            }

            #endregion

            #region Implementation of IEnumerator

            public bool MoveNext()
            {
                return enumerator.MoveNext();
            }

            public void Reset()
            {
                enumerator.Reset();
            }

            public T Current
            {
                get { return (T)enumerator.Current; }
            }

            object IEnumerator.Current
            {
                get { return enumerator.Current; }
            }

            #endregion
        }

        /// <summary>
        /// Lazy: each item is cast as it is yielded, so an item of the wrong type stops enumeration
        /// with InvalidCastException.
        /// </summary>
        public static IEnumerable<T> Cast<T>(IEnumerable source)
        {
            foreach (T item in source)
            {
                yield return item;
            }
        }

        public static IEnumerator<T> CastEnumerator<T>(IEnumerator source)
        {
            return new InternalIEnumerator<T>(source);
        }
    }
}
