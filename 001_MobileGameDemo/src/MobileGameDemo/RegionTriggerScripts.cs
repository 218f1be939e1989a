/*
 * Passes trigger enter, stay and exit messages on this object to subscribers. The events are
 * backed by private delegates, so outside code can subscribe but cannot raise them.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class RegionTriggerScripts : MonoBehaviour
    {
        public delegate void TriggerEventDelegate(Collider collider);
        public event TriggerEventDelegate TriggerEnterEvent
        {
            add { TriggerEnter += value; }
            remove { TriggerEnter -= value; }
        }
        public event TriggerEventDelegate TriggerStayEvent
        {
            add { TriggerStay += value; }
            remove { TriggerStay -= value; }
        }
        public event TriggerEventDelegate TriggerExitEvent
        {
            add { TriggerExit += value; }
            remove { TriggerExit -= value; }
        }

        private TriggerEventDelegate TriggerEnter;
        private TriggerEventDelegate TriggerStay;
        private TriggerEventDelegate TriggerExit;

        /// <summary>
        /// Each handler checks for null first, because invoking a delegate with no subscribers
        /// would throw.
        /// </summary>
        protected void OnTriggerEnter(Collider collider)
        {
            if (TriggerEnter != null)
            {
                TriggerEnter(collider);
            }
        }

        protected void OnTriggerExit(Collider collider)
        {
            if (TriggerExit != null)
            {
                TriggerExit(collider);
            }
        }

        /// <summary>
        /// Stay fires on each physics step while a collider stays inside, so its subscribers run
        /// that often.
        /// </summary>
        protected void OnTriggerStay(Collider collider)
        {
            if (TriggerStay != null)
            {
                TriggerStay(collider);
            }
        }
    }
}
