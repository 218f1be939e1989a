/*
 * Passes Unity's collision-enter, trigger-enter and trigger-exit messages on this object to
 * subscribers. The events are backed by private delegates. Callers can also turn collision with
 * another collider on or off.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class CollisionScript : BaseScript
    {
        public delegate void CollisionEventDelegate(Collision collision);

        public delegate void TriggerEventDelegate(Collider collider);

        /// <summary>
        /// Looks up this object's Collider on each call. Passing true clears the ignore pair, and
        /// false makes physics ignore contacts between the two colliders.
        /// </summary>
        public void SetCollidableWith(Collider collider, bool enable)
        {
            Collider thisCollider = gameObject.GetComponent<Collider>();
            Physics.IgnoreCollision(thisCollider, collider, !enable);
        }
        public bool isPureCollsionObject;
        /// <summary>
        /// The explicit add and remove accessors keep the delegates private, so outside code can
        /// subscribe but cannot raise or clear the events.
        /// </summary>
        public event CollisionEventDelegate CollisionEnterEvent
        {
            add { CollisionEnter += value; }
            remove { CollisionEnter -= value; }
        }
        public event TriggerEventDelegate TriggerEnterEvent
        {
            add { TriggerEnter += value; }
            remove { TriggerEnter -= value; }
        }
        public event TriggerEventDelegate TriggerExitEvnet
        {
            add { TriggerExit += value; }
            remove { TriggerExit -= value; }
        }

        private CollisionEventDelegate CollisionEnter;
        private TriggerEventDelegate TriggerEnter;
        private TriggerEventDelegate TriggerExit;

        /// <summary>
        /// Virtual so subclasses can change how the message is passed on. An override that skips
        /// the base call stops the event.
        /// </summary>
        protected virtual void OnCollisionEnter(Collision collision)
        {
            if (CollisionEnter != null)
            {
                CollisionEnter(collision);
            }
        }

        protected virtual void OnTriggerEnter(Collider collider)
        {
            if (TriggerEnter != null)
            {
                TriggerEnter(collider);
            }
        }

        protected virtual void OnTriggerExit(Collider collider)
        {
            if (TriggerExit != null)
            {
                TriggerExit(collider);
            }
        }
    }
}
