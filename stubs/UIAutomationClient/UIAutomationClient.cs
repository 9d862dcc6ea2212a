// Stand-in for Windows' UI Automation client (the COM interop Interop.UIAutomationClient): UI Automation is a part
// of Windows, and its interop package is not served. This one sees the TextBox and RichTextBox controls of this
// process's open Windows Forms windows: their focus, text, character positions on screen, text and scroll
// changes, and their window's moves.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Interop.UIAutomationClient
{
    public static class UIA_PropertyIds
    {
        public const int UIA_ControlTypePropertyId = 30003;
        public const int UIA_NamePropertyId = 30005;
        public const int UIA_IsTextPatternAvailablePropertyId = 30040;
        public const int UIA_IsValuePatternAvailablePropertyId = 30043;
        public const int UIA_ScrollHorizontalScrollPercentPropertyId = 30053;
        public const int UIA_ScrollVerticalScrollPercentPropertyId = 30055;
    }

    public static class UIA_PatternIds
    {
        public const int UIA_ValuePatternId = 10002;
        public const int UIA_ScrollPatternId = 10004;
        public const int UIA_TextPatternId = 10014;
        public const int UIA_LegacyIAccessiblePatternId = 10018;
        public const int UIA_TextPattern2Id = 10024;
    }

    public static class UIA_EventIds
    {
        public const int UIA_StructureChangedEventId = 20002;
        public const int UIA_Text_TextChangedEventId = 20015;
    }

    public static class UIA_ControlTypeIds
    {
        public const int UIA_EditControlTypeId = 50004;
        public const int UIA_DocumentControlTypeId = 50030;
        public const int UIA_WindowControlTypeId = 50032;
    }

    public static class UIA_AttributeIds
    {
        public const int UIA_IsReadOnlyAttributeId = 40015;
    }

    public enum TreeScope
    {
        TreeScope_Element = 1
    }

    public interface IUIAutomationFocusChangedEventHandler
    {
        void HandleFocusChangedEvent(IUIAutomationElement sender);
    }

    public interface IUIAutomationEventHandler
    {
        void HandleAutomationEvent(IUIAutomationElement sender, int eventId);
    }

    public interface IUIAutomationPropertyChangedEventHandler
    {
        void HandlePropertyChangedEvent(IUIAutomationElement sender, int propertyId, object newValue);
    }

    public interface IUIAutomationCacheRequest
    {
        void AddProperty(int propertyId);
        void AddPattern(int patternId);
    }

    public interface IUIAutomationTreeWalker
    {
        IUIAutomationElement GetParentElement(IUIAutomationElement element);
    }

    public interface IUIAutomation
    {
        object ReservedNotSupportedValue { get; }
        IUIAutomationTreeWalker ControlViewWalker { get; }
        IUIAutomationCacheRequest CreateCacheRequest();
        void AddFocusChangedEventHandler(IUIAutomationCacheRequest cacheRequest, IUIAutomationFocusChangedEventHandler handler);
        void AddAutomationEventHandler(int eventId, IUIAutomationElement element, TreeScope scope, IUIAutomationCacheRequest cacheRequest, IUIAutomationEventHandler handler);
        void RemoveAutomationEventHandler(int eventId, IUIAutomationElement element, IUIAutomationEventHandler handler);
        void AddPropertyChangedEventHandler(IUIAutomationElement element, TreeScope scope, IUIAutomationCacheRequest cacheRequest, IUIAutomationPropertyChangedEventHandler handler, int[] propertyArray);
        void RemovePropertyChangedEventHandler(IUIAutomationElement element, IUIAutomationPropertyChangedEventHandler handler);
    }

    /// <summary>
    /// The stub raises every handler synchronously on the thread of the Windows Forms event; UI
    /// Automation calls client handlers on its own threads.
    /// </summary>
    public class CUIAutomation : IUIAutomation, IUIAutomationTreeWalker
    {
        internal static readonly object NotSupported = new object();

        private readonly List<IUIAutomationFocusChangedEventHandler> _focusHandlers = new List<IUIAutomationFocusChangedEventHandler>();
        private readonly HashSet<Control> _focusWatched = new HashSet<Control>();
        private readonly List<(Control Control, int EventId, object Handler, Action Remove)> _subscriptions =
            new List<(Control Control, int EventId, object Handler, Action Remove)>();

        public object ReservedNotSupportedValue => NotSupported;

        public IUIAutomationTreeWalker ControlViewWalker => this;

        /// <summary>
        /// A control without a parent gives null here, where UI Automation's control view returns
        /// the desktop root element for a top-level window.
        /// </summary>
        public IUIAutomationElement GetParentElement(IUIAutomationElement element)
        {
            var parent = ((Element)element).Control.Parent;
            return parent == null ? null : new Element(parent);
        }

        public IUIAutomationCacheRequest CreateCacheRequest()
        {
            return new CacheRequest();
        }

        /// <summary>
        /// Follows the text boxes of the forms open now, and of those opened later on this thread.
        /// </summary>
        public void AddFocusChangedEventHandler(IUIAutomationCacheRequest cacheRequest, IUIAutomationFocusChangedEventHandler handler)
        {
            // Only controls derived from TextBoxBase in this process report focus here, unlike UI
            // Automation, which reports focus changes of every element on the desktop.
            _focusHandlers.Add(handler);
            WatchFocus(Application.OpenForms.Cast<Form>());
            Application.Idle += (sender, args) => WatchFocus(Application.OpenForms.Cast<Form>());
        }

        private void WatchFocus(IEnumerable<Control> controls)
        {
            foreach (var control in controls)
            {
                if (control is TextBoxBase && _focusWatched.Add(control))
                {
                    control.GotFocus += (sender, args) => _focusHandlers.ForEach(h => h.HandleFocusChangedEvent(new Element(control)));
                }
                WatchFocus(control.Controls.Cast<Control>());
            }
        }

        public void AddAutomationEventHandler(int eventId, IUIAutomationElement element, TreeScope scope, IUIAutomationCacheRequest cacheRequest, IUIAutomationEventHandler handler)
        {
            var control = ((Element)element).Control;
            EventHandler raise = (sender, args) => handler.HandleAutomationEvent(element, eventId);
            // Event IDs other than text changed and structure changed are ignored without error,
            // and structure changed stands for the control's moves and resizes, whereas in UI
            // Automation it reports elements added to or removed from the tree.
            if (eventId == UIA_EventIds.UIA_Text_TextChangedEventId)
            {
                control.TextChanged += raise;
                _subscriptions.Add((control, eventId, handler, () => control.TextChanged -= raise));
            }
            else if (eventId == UIA_EventIds.UIA_StructureChangedEventId)
            {
                control.Move += raise;
                control.Resize += raise;
                _subscriptions.Add((control, eventId, handler, () =>
                {
                    control.Move -= raise;
                    control.Resize -= raise;
                }));
            }
        }

        public void RemoveAutomationEventHandler(int eventId, IUIAutomationElement element, IUIAutomationEventHandler handler)
        {
            Remove(((Element)element).Control, eventId, handler);
        }

        /// <summary>
        /// Follows a RichTextBox's scrolling, with the new percent.
        /// </summary>
        public void AddPropertyChangedEventHandler(IUIAutomationElement element, TreeScope scope, IUIAutomationCacheRequest cacheRequest, IUIAutomationPropertyChangedEventHandler handler, int[] propertyArray)
        {
            // Plain TextBox controls report no scrolling in this stub, and the vertical percent is
            // the first visible line over the line count rather than UI Automation's scroll
            // position.
            if (!(((Element)element).Control is RichTextBox box))
            {
                return;
            }
            EventHandler vertical = (sender, args) => handler.HandlePropertyChangedEvent(element,
                UIA_PropertyIds.UIA_ScrollVerticalScrollPercentPropertyId, 100.0 * TextRange.FirstVisibleLine(box) / Math.Max(1, box.Lines.Length));
            EventHandler horizontal = (sender, args) => handler.HandlePropertyChangedEvent(element,
                UIA_PropertyIds.UIA_ScrollHorizontalScrollPercentPropertyId, 100.0 * Math.Max(0, -box.GetPositionFromCharIndex(0).X) / Math.Max(1, box.ClientSize.Width));
            if (propertyArray.Contains(UIA_PropertyIds.UIA_ScrollVerticalScrollPercentPropertyId))
            {
                box.VScroll += vertical;
            }
            if (propertyArray.Contains(UIA_PropertyIds.UIA_ScrollHorizontalScrollPercentPropertyId))
            {
                box.HScroll += horizontal;
            }
            _subscriptions.Add((box, 0, handler, () =>
            {
                box.VScroll -= vertical;
                box.HScroll -= horizontal;
            }));
        }

        public void RemovePropertyChangedEventHandler(IUIAutomationElement element, IUIAutomationPropertyChangedEventHandler handler)
        {
            Remove(((Element)element).Control, 0, handler);
        }

        private void Remove(Control control, int eventId, object handler)
        {
            foreach (var subscription in _subscriptions.Where(s => s.Control == control && s.EventId == eventId && s.Handler == handler).ToList())
            {
                subscription.Remove();
                _subscriptions.Remove(subscription);
            }
        }

        /// <summary>
        /// The stand-in reads every value live, so a cache request keeps nothing.
        /// </summary>
        private class CacheRequest : IUIAutomationCacheRequest
        {
            public void AddProperty(int propertyId)
            {
            }

            public void AddPattern(int patternId)
            {
            }
        }
    }
}
