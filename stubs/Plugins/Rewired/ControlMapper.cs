// Stand-in for Rewired.UI.ControlMapper.ControlMapper (Rewired's rebinding screen): open/closed state and its events, no UI.
using System;
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
    public class ControlMapper : MonoBehaviour
    {
        public event Action ScreenOpenedEvent;
        public event Action ScreenClosedEvent;

        public bool isOpen { get; private set; }

        public void Open()
        {
            if (isOpen)
                return;
            isOpen = true;
            ScreenOpenedEvent?.Invoke();
        }

        public void Close(bool _bSave)
        {
            if (!isOpen)
                return;
            isOpen = false;
            ScreenClosedEvent?.Invoke();
        }
    }
}
