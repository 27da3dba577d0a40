/*
 * Exposes an inspector-assigned EventSystem through a singleton instance, registered in Awake.
 * Other code reaches it as Instance.current.
 */
namespace Metal.Gui
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class EventSystemManager : SingletonBehaviour<EventSystemManager>
    {
        [SerializeField]
        private EventSystem eventSystem;

        public EventSystem current
        {
            get
            {
                return eventSystem;
            }
        }

        void Awake()
        {
            SingletonBehaviour<EventSystemManager>.Instance = this;
        }
    }
}
