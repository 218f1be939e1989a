/*
 * Imitates dragging an icon out of a pressed NGUI region. A press starts a drag that every
 * instance shares through static state. The press shows DragObject under the pointer and records
 * the region it started in. Drag events move the icon, and hovering a region while a drag is
 * active ends it as a drop. A release only sets a failure flag; it does not end the drag by
 * itself.
 */
using UnityEngine;

namespace MobileGameDemo
{
    public class FakeDragEffect : MonoBehaviour
    {
        public delegate void VoidDelegate(GameObject container, GameObject dragObject);

        public VoidDelegate BeginDragHandle;

        public VoidDelegate DragingHandle;

        public VoidDelegate DragFailHandle;

        public VoidDelegate EndDragHandle;

        public GameObject DragObject;

        /// <summary>
        /// Static, so only one drag can be active across all instances at a time. This holds the
        /// region where the drag began.
        /// </summary>
        private static GameObject CurContanier = null;

        private static bool DragActive = false;

        private static bool NeedDragFail = false;

        private void Start()
        {
            UIEventListener.Get(gameObject).onPress += RegionOnPress;
            UIEventListener.Get(gameObject).onDrag += RegionOnDrag;
            UIEventListener.Get(gameObject).onHover += RegionOnHover;
        }

        private void Update()
        {
            // A release flagged in RegionOnPress is handled a frame later by the region the drag
            // began in, so a hover on the drop target in between can complete the drag first.
            if (NeedDragFail && CurContanier == gameObject)
            {
                if (null != DragFailHandle)
                {
                    DragFailHandle(CurContanier, DragObject);
                }
                DragActive = false;
                DragObject.SetActive(false);
                NeedDragFail = false;
            }
        }

        private void RegionOnPress(GameObject go, bool state)
        {
            if (!DragActive && state)
            {
                if (null != BeginDragHandle)
                {
                    BeginDragHandle(go, DragObject);
                }

                Vector3 pos = new Vector3();
                // Maps the pointer from screen pixels to local units. The right edge gives x = 640
                // * 1.7777 / 2, about 568.9, and the top edge gives y = 320, with the screen
                // centre at 0. z is fixed at 1.
                pos.x = (Input.mousePosition.x - Screen.width / 2f) / (Screen.width / 2f) * 640 * 1.7777f / 2;
                pos.y = (Input.mousePosition.y - Screen.height / 2f) / (Screen.height / 2f) * 640 / 2;
                pos.z = 1;
                DragObject.gameObject.transform.localPosition = pos;
                DragActive = true;
                CurContanier = go;
            }
            // Checked after the start branch, so a release flags failure only while a drag is
            // active, and a press during an active drag is ignored.
            if (DragActive && !state)
            {
                NeedDragFail = true;
            }
        }

        /// <summary>
        /// Fires for drags in any region, whether or not a drag is active.
        /// </summary>
        private void RegionOnDrag(GameObject go, Vector2 delta)
        {
            if (null != DragingHandle)
            {
                DragingHandle(go, DragObject);
            }

            if (null != DragObject)
            {
                Vector3 pos = new Vector3();
                pos.x = (Input.mousePosition.x - Screen.width / 2f) / (Screen.width / 2f) * 640 * 1.7777f / 2;
                pos.y = (Input.mousePosition.y - Screen.height / 2f) / (Screen.height / 2f) * 640 / 2;
                pos.z = 1;
                DragObject.gameObject.transform.localPosition = pos;
            }
        }

        private void RegionOnHover(GameObject go, bool state)
        {
            // Any region with this component counts as the drop target, including the one the drag
            // began in. Clearing NeedDragFail here cancels a failure that is still pending.
            if (DragActive && state)
            {
                if (null != EndDragHandle)
                {
                    EndDragHandle(go, DragObject);
                }

                DragObject.SetActive(false);
                DragActive = false;
                NeedDragFail = false;
            }
        }
    }
}
