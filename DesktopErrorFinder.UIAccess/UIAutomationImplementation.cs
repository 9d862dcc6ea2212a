/*
 * Tracks the focused UI Automation element across processes. When the element belongs to a
 * supported application and is editable, it becomes the working element for reading text, locating
 * phrases on screen and typing replacements. HandleFocusChangedEvent picks that element and raises
 * WindowChanged. RegisterListener then attaches text, structure and scroll-property handlers to
 * it, plus a foreground hook for Outlook, and the handler callbacks turn these into TextChanged,
 * PositionChanged and Scrolled events. GetText stores the text pattern and document range that
 * Replace, both GetPositionInVisibleRange overloads, GetRangePosition and ResetDocumentRange
 * reuse, so it has to run before them. LastReplaceTime stamps each replacement so that focus, text
 * and foreground events arriving within half a second can be suppressed.
 */
using System.Drawing;
using Interop.UIAutomationClient;
using DesktopErrorFinder.Common;
using NLog;
using System.Diagnostics;
using System.Runtime.InteropServices.ComTypes;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DesktopErrorFinder.UIAccess.model;
using System.Windows.Threading;
using DescktopErrorFinder.WindowApi;

namespace DesktopErrorFinder.UIAccess
{
    public partial class UIAutomationImplementation : IAutomation, IUIAutomationFocusChangedEventHandler, IUIAutomationEventHandler, IUIAutomationPropertyChangedEventHandler
    {
        /// <summary>
        /// Root automation object, created in the constructor; every handler registration and
        /// removal goes through it.
        /// </summary>
        IUIAutomation _automationClient;
        /// <summary>
        /// Passed with the focus handler registration, so focus senders arrive with text/value
        /// availability and the listed patterns already cached.
        /// </summary>
        IUIAutomationCacheRequest? _cacheRequest;
        /// <summary>
        /// Text pattern last chosen by GetText; Replace, the offset-based GetPositionInVisibleRange
        /// and ResetDocumentRange dereference it directly, so GetText must have succeeded first.
        /// </summary>
        IUIAutomationTextPattern? _textPattern;
        /// <summary>
        /// Document range from the last GetText call; GetRangePosition clones its position cursor
        /// from it.
        /// </summary>
        IUIAutomationTextRange? _currentTextRange;
        private Dispatcher _dispatcher;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public List<string> SupportedApplication { get; set; } = new();
        public IUIAutomationElement? SupportedElement => element;
        public IUIAutomationElement? CurrentElement => currentElement;
        /// <summary>
        /// Foreground hook handle; null means no hook is installed, which lets the subscribe method
        /// install at most one and the unsubscribe method return early.
        /// </summary>
        private nint? _hWinEventHookForeground;
        /// <summary>
        /// Process id of the last focus event that passed the filters; GetCurrentApplicationName
        /// resolves the name from it on each call.
        /// </summary>
        private int currentProcessId;
        /// <summary>
        /// Working element, replaced only when a focus event comes from a supported application and
        /// passes CheckElement; CurrentElement instead follows every accepted focus event.
        /// </summary>
        private IUIAutomationElement element;
        private IUIAutomationElement? currentElement;
        private bool WindowChangedReported = false;
        private bool isRegister = false;
        /// <summary>
        /// Cursor for GetRangePosition: the clone is moved by differences, and lastmoveForPosi
        /// holds the start offset it was last moved to; ResetCurrentTextRange clears both.
        /// </summary>
        private IUIAutomationTextRange? clonedRangeForPosi;
        private int lastmoveForPosi = 0;
        /// <summary>
        /// Remaining range for the phrase search; each hit moves its start past the match.
        /// </summary>
        private IUIAutomationTextRange? searchRange;
        /// <summary>
        /// Last focused process that is neither this application nor the ignored explorer process.
        /// </summary>
        string beforeLtApplication = string.Empty;
        /// <summary>
        /// Starts at construction time, so the half-second suppression windows also apply right
        /// after startup.
        /// </summary>
        private DateTime LastReplaceTime = DateTime.Now;
        /// <summary>
        /// Delegate handed to the native hooks; as a field it stays reachable for as long as this
        /// object does, which a delegate held by native code needs.
        /// </summary>
        private readonly WinHook.WinEventDelegate _winEventDelegate;
        /// <summary>
        /// Main window handle of the tracked process, used to find the thread the foreground hook
        /// is limited to.
        /// </summary>
        private nint _processWnd;
        private nint _hWinEventHookScrollingStart;
        private nint _hWinEventHookScrollingEnd;
        private nint _hWinEventHookLocationChange;

        /// <summary>
        /// Builds one cache request for the focus handler and creates the hook delegate once, so
        /// every hook shares the same instance.
        /// </summary>
        public UIAutomationImplementation(Dispatcher dispatcher)
        {
            _automationClient = new CUIAutomation();
            _cacheRequest = _automationClient.CreateCacheRequest();
            _cacheRequest.AddProperty(UIA_PropertyIds.UIA_IsTextPatternAvailablePropertyId);
            _cacheRequest.AddProperty(UIA_PropertyIds.UIA_IsValuePatternAvailablePropertyId);
            _cacheRequest.AddPattern(UIA_PatternIds.UIA_TextPatternId);
            _cacheRequest.AddPattern(UIA_PatternIds.UIA_TextPattern2Id);
            _cacheRequest.AddPattern(UIA_PatternIds.UIA_ScrollPatternId);
            _cacheRequest.AddPattern(UIA_PatternIds.UIA_LegacyIAccessiblePatternId);
            _cacheRequest.AddPattern(UIA_PatternIds.UIA_ValuePatternId);
            _winEventDelegate = WinEventCallback;
            this._dispatcher = dispatcher;
        }

        public bool IsNotSupported(IUIAutomationElement element)
        {
            return this.element == _automationClient.ReservedNotSupportedValue;
        }

        /// <summary>
        /// Only registers the focus handler; every later step is driven by HandleFocusChangedEvent.
        /// </summary>
        public void Start()
        {
            RegisterFocusChangeListener();
        }

        /// <summary>
        /// Reads the working element; as a side effect it refreshes _textPattern and
        /// _currentTextRange for later position and replace calls.
        /// </summary>
        public string GetText()
        {
            return GetText(element);
        }

        private void RegisterFocusChangeListener()
        {
            _automationClient.AddFocusChangedEventHandler(_cacheRequest, this);
        }

        public event TextChanged TextChanged;
        public event PositionChanged PositionChanged;
        public event Scrolled Scrolled;
        public event WindowChanged WindowChanged;

        /// <summary>
        /// Filters focus events and decides whether the sender becomes the working element. Any
        /// exception, including a lookup of a process that has already exited, is logged and the
        /// event is dropped.
        /// </summary>
        public void HandleFocusChangedEvent(IUIAutomationElement sender)
        {
            try
            {
                var process = Process.GetProcessById(sender.CurrentProcessId);

                // Focus from the ignored notification process returns before any state changes.
                if (process?.ProcessName == Common.Constants.IgnoreMailNotification)
                {
                    return;
                }
                // Ignore consecutive focus changed events
                if (process.ProcessName == Common.Constants.EligibleProcessEnum.OUTLOOK.ToString())
                {
                    // Replace calls SetFocus, so Outlook focus events within 0.5 s of it are
                    // dropped: a replace at T followed by focus at T+0.3 s gives 0.3 < 0.5, and
                    // the event is ignored.
                    if (DateTime.Now.Subtract(LastReplaceTime).TotalSeconds < 0.5) return;
                }

                // Processes in EveryChangeNeedCheck, compared upper-cased, are rechecked on every
                // focus change, e.g. moving between fields in the same Word process; other
                // processes are rechecked only when the process id changes.
                if (sender.CurrentProcessId != currentProcessId || Constants.EveryChangeNeedCheck.Contains(process.ProcessName.ToUpper()))
                {
                    currentProcessId = sender.CurrentProcessId;
                    // Compares the process name with this application's domain name and with the
                    // ignored explorer name, so switching to either keeps the previously
                    // remembered application.
                    if (Process.GetProcessById(sender.CurrentProcessId).ProcessName != AppDomain.CurrentDomain.FriendlyName && Process.GetProcessById(sender.CurrentProcessId).ProcessName != Common.Constants.IgnoreWinExplorerName)
                    {
                        beforeLtApplication = Process.GetProcessById(sender.CurrentProcessId).ProcessName;
                    }

                    currentElement = sender;

                    // The process name is upper-cased before the lookup, so SupportedApplication
                    // must hold upper-case names to match.
                    if (SupportedApplication.Contains(Process.GetProcessById(sender.CurrentProcessId).ProcessName.ToUpper()) && CheckElement(sender))
                    {
                        // Only this branch replaces element; in the else branch the previous
                        // working element stays, and later text calls still act on it.
                        element = sender;
                        WindowChangedReported = false;
                        WindowChanged?.Invoke(Process.GetProcessById(sender.CurrentProcessId).ProcessName, sender.CurrentName);
                    }
                    else
                    {
                        // WindowChanged fires in both branches with the process and element names,
                        // so subscribers are told about unsupported windows too.
                        WindowChangedReported = true;
                        WindowChanged?.Invoke(Process.GetProcessById(sender.CurrentProcessId).ProcessName, sender.CurrentName);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Attaches listeners to the current working element, which must already be set, since the
        /// text listener reads its properties directly. The UIA handlers are added synchronously,
        /// while the Outlook foreground hook and scroll subscription are queued to the dispatcher
        /// and run on its thread later.
        /// </summary>
        public void RegisterListener()
        {
            RegisterWindowMoveListener(element);
            RegisterTextChangedListener(element);
            RegisterPropertyChangedListener(element);

            if (GetCurrentApplicationName() == Common.Constants.EligibleProcessEnum.OUTLOOK.ToString())
                _dispatcher.BeginInvoke(DispatcherPriority.Normal, SubscribeAdditionalForegroundListener);

            _dispatcher.BeginInvoke(DispatcherPriority.Normal, () =>
            {
                SubscribeToScrollChanged();
            });
            isRegister = true;
        }

        /// <summary>
        /// Queues hook removal to the dispatcher, and removes the UIA handlers on a thread-pool
        /// task, but only when RegisterListener has run since the last removal.
        /// </summary>
        public void UnRegisterListener()
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, () =>
            {
                UnsubscribeScrollChanges();
            });
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, UnregisterAdditionalForegroundListener);

            if (isRegister)
            {
                Task.Run(() =>
                {
                    UnregisterListeners(element);
                });
            }
        }

        /// <summary>
        /// Example: an Outlook edit control named "To" fails the name test and is rejected. An
        /// Outlook document control, or any element of another process, passes that test. Every
        /// element must then also report not read-only, and GetIsReadOnlyAttribute returns true
        /// when there is no text pattern, so elements without one are rejected.
        /// </summary>
        public bool CheckElement(IUIAutomationElement element)
        {
            var status = true;
            // Compared case-sensitively with the exact process name.
            if (Process.GetProcessById(element.CurrentProcessId).ProcessName == "OUTLOOK")
            {
                if (element.GetCurrentPropertyValue(UIA_PropertyIds.UIA_ControlTypePropertyId).Equals(UIA_ControlTypeIds.UIA_EditControlTypeId))
                {
                    status = Constants.AllowedElements.Contains(element.GetCurrentPropertyValue(UIA_PropertyIds.UIA_NamePropertyId).ToString());
                }
            }
            else
            {
                status = true;
            }

            var readOnly = GetIsReadOnlyAttribute(element);

            return status && (!readOnly);
        }

        /// <summary>
        /// Listens for structure changes only when the parent is a window control;
        /// HandleAutomationEvent turns them into PositionChanged.
        /// </summary>
        private void RegisterWindowMoveListener(IUIAutomationElement element)
        {
            var parentElement = GetParentElement(element);
            if (parentElement != null && parentElement.GetCurrentPropertyValue(UIA_PropertyIds.UIA_ControlTypePropertyId).Equals(UIA_ControlTypeIds.UIA_WindowControlTypeId))
            {
                _automationClient.AddAutomationEventHandler(UIA_EventIds.UIA_StructureChangedEventId, parentElement, TreeScope.TreeScope_Element, null, this);
            }
        }

        /// <summary>
        /// Only document controls get text-changed events, so plain edit fields, such as an Outlook
        /// subject line, never raise TextChanged through this path.
        /// </summary>
        private void RegisterTextChangedListener(IUIAutomationElement element)
        {
            if (element.GetCurrentPropertyValue(UIA_PropertyIds.UIA_ControlTypePropertyId).Equals(UIA_ControlTypeIds.UIA_DocumentControlTypeId))
            {
                _automationClient.AddAutomationEventHandler(UIA_EventIds.UIA_Text_TextChangedEventId, element, TreeScope.TreeScope_Element, null, this);
            }
        }

        private void RegisterStructureChangedListener(IUIAutomationElement element)
        {
            if (element.GetCurrentPropertyValue(UIA_PropertyIds.UIA_ControlTypePropertyId).Equals(UIA_ControlTypeIds.UIA_DocumentControlTypeId))
            {
                _automationClient.AddAutomationEventHandler(UIA_EventIds.UIA_StructureChangedEventId, element, TreeScope.TreeScope_Element, null, this);
            }
        }

        /// <summary>
        /// Watches both scroll percentages on document controls; HandlePropertyChangedEvent maps
        /// either one to Scrolled.
        /// </summary>
        private void RegisterPropertyChangedListener(IUIAutomationElement element)
        {
            if (element.GetCurrentPropertyValue(UIA_PropertyIds.UIA_ControlTypePropertyId).Equals(UIA_ControlTypeIds.UIA_DocumentControlTypeId))
            {
                int[] propertyIds = { UIA_PropertyIds.UIA_ScrollVerticalScrollPercentPropertyId, UIA_PropertyIds.UIA_ScrollHorizontalScrollPercentPropertyId };
                _automationClient.AddPropertyChangedEventHandler(element, TreeScope.TreeScope_Element, null, this, propertyIds);
            }
        }

        /// <summary>
        /// With a null element nothing is removed and isRegister stays true.
        /// </summary>
        private void UnregisterListeners(IUIAutomationElement element)
        {
            if (element != null)
            {
                _automationClient.RemoveAutomationEventHandler(UIA_EventIds.UIA_Text_TextChangedEventId, element, this);

                var parentElement = GetParentElement(element);
                if (parentElement is not null)
                {
                    _automationClient.RemoveAutomationEventHandler(UIA_EventIds.UIA_StructureChangedEventId, parentElement, this);
                }
                _automationClient.RemovePropertyChangedEventHandler(element, this);
                isRegister = false;
                Console.WriteLine("removed some listeners");
            }
        }

        /// <summary>
        /// Tries TextPattern2 first and falls back to TextPattern when that yields an empty string,
        /// storing whichever pattern and document range was used last. For example, TextPattern2
        /// gives "" and TextPattern gives "Hello": the TextPattern pair is kept and "Hello" is
        /// returned. Without an element or a pattern it returns an empty string; on an exception it
        /// returns null.
        /// </summary>
        private string? GetText(IUIAutomationElement? element)
        {
            try
            {
                string? currentText = string.Empty;

                if (_automationClient != null && element != null)
                {
                    var textPattern2 = element.GetCurrentPattern(UIA_PatternIds.UIA_TextPattern2Id) as IUIAutomationTextPattern2;
                    var textPattern = element.GetCurrentPattern(UIA_PatternIds.UIA_TextPatternId) as IUIAutomationTextPattern;

                    if (textPattern2 != null)
                    {
                        _textPattern = textPattern2;
                        _currentTextRange = textPattern2.DocumentRange;
                        // A length of -1 reads the whole range without a limit.
                        currentText = _currentTextRange.GetText(-1);
                    }
                    if (textPattern != null && currentText == string.Empty)
                    {
                        _textPattern = textPattern;
                        _currentTextRange = textPattern.DocumentRange;
                        currentText = _currentTextRange.GetText(-1);
                    }
                }

                return currentText;
            }
            catch (Exception e)
            {
                Logger.Error("Failed to get text " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Wraps each visible range with its index; that index is the visibleRange or searchInRange
        /// argument of Replace and GetPositionInVisibleRange. Those methods fetch the visible
        /// ranges anew, so an index only stays meaningful while the visible ranges are unchanged.
        /// </summary>
        public List<TextRangeElement> GetTexts()
        {
            var list = new List<TextRangeElement>();

            if (_automationClient != null && element != null)
            {
                var textPattern2 = element.GetCurrentPattern(UIA_PatternIds.UIA_TextPattern2Id) as IUIAutomationTextPattern2;
                var textPattern = element.GetCurrentPattern(UIA_PatternIds.UIA_TextPatternId) as IUIAutomationTextPattern;
                var textRangeArray = textPattern2 != null ? textPattern2.GetVisibleRanges() : textPattern.GetVisibleRanges();


                if (textRangeArray == null) return list;

                for (int i = 0; i < textRangeArray.Length; i++)
                {
                    list.Add(new TextRangeElement(i, textRangeArray.GetElement(i)));
                }
            }

            return list;
        }

        /// <summary>
        /// Prefers TextPattern2 and falls back to TextPattern.
        /// </summary>
        public IUIAutomationTextRangeArray GetVisibleRanges()
        {
            var textPattern2 = element.GetCurrentPattern(UIA_PatternIds.UIA_TextPattern2Id) as IUIAutomationTextPattern2;
            var textPattern = element.GetCurrentPattern(UIA_PatternIds.UIA_TextPatternId) as IUIAutomationTextPattern;
            return textPattern2 == null ? textPattern.GetVisibleRanges() : textPattern2.GetVisibleRanges();
        }

        /// <summary>
        /// Returns a clone of the document range that, with several visible ranges, is narrowed to
        /// run from the start of the first one to the end of the last. It returns null when no
        /// pattern is given.
        /// </summary>
        public IUIAutomationTextRange? GetVisibleRangesOnly(IUIAutomationTextPattern textPatternRange)
        {
            if (textPatternRange != null)
            {
                var myRange = textPatternRange.DocumentRange.Clone();
                var visibleRanges = textPatternRange.GetVisibleRanges();

                if (visibleRanges.Length == 1)
                {
                    return myRange;
                }

                if (visibleRanges != null && visibleRanges.Length > 1)
                {
                    var start = visibleRanges.GetElement(0);
                    var end = visibleRanges.GetElement(visibleRanges.Length - 1);
                    myRange.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start, start, TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);
                    myRange.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, end, TextPatternRangeEndpoint.TextPatternRangeEndpoint_End);
                }

                return myRange;
            }

            return null;
        }

        /// <summary>
        /// Places a range start characters into visible range visibleRange and extends it by end -
        /// start characters. For phrase "Hause", a read of "xHause" is trimmed from the front until
        /// it matches. A read of the same length that differs is shifted one character forward up
        /// to five times, and the method returns false if none match. A shorter read returns false
        /// at once. On success it focuses the element, selects the range and types the replacement
        /// over it.
        /// </summary>
        public bool Replace(int start, int end, int visibleRange, string originalPhrase, string replacement)
        {
            // Stamped first, so the focus, text and foreground events this replacement causes fall
            // inside the half-second suppression windows.
            LastReplaceTime = DateTime.Now;
            var range = _textPattern.GetVisibleRanges().GetElement(visibleRange).Clone();
            range.Move(TextUnit.TextUnit_Character, start);
            // Collapses the range to its start before it is extended by the phrase length.
            range.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, range, TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);
            range.MoveEndpointByUnit(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, TextUnit.TextUnit_Character, end - start);
            var text = range.GetText(-1);
            if (text != originalPhrase)
            {
                // Drops leading characters until the length matches, so a range that picked up
                // extra text is tested, and replaced, on its tail.
                while (text.Length > originalPhrase.Length)
                {
                    text = text.Substring(1, text.Length - 1);
                    range.MoveEndpointByUnit(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start, TextUnit.TextUnit_Character, 1);
                }

                if (text != originalPhrase)
                {
                    if (text.Length == originalPhrase.Length)
                    {
                        // Each pass moves one character further right; t == 4 is the fifth and
                        // last attempt.
                        for (int t = 0; t < 5; t++)
                        {
                            range.Move(TextUnit.TextUnit_Character, 1);
                            range.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, range, TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);
                            range.MoveEndpointByUnit(TextPatternRangeEndpoint.TextPatternRangeEndpoint_End, TextUnit.TextUnit_Character, end - start);
                            if (range.GetText(-1) == originalPhrase)
                            {
                                break;
                            }
                            if (t == 4) return false;
                        }
                    }
                    else
                    {
                        Logger.Debug($"Skipped replace because text was not matching. Expected : [{originalPhrase}] but was [{text}]");
                        Logger.Debug($"Length originalPhrase : {originalPhrase.Length} - actual : {text.Length}");
                        return false;
                    }
                }
            }

            // Focus and then selection must precede the keystrokes, so the typed text replaces
            // exactly the selected phrase.
            element.SetFocus();
            range.Select();
            // Braces make SendKeys type its key and modifier characters as they stand.
            System.Windows.Forms.SendKeys.SendWait(Regex.Replace(replacement, @"[+^%~(){}\[\]]", "{$0}"));
            return true;
        }

        /// <summary>
        /// Raw bounding rectangle of the working element, without DPI scaling.
        /// </summary>
        public tagRECT GetPosition()
        {
            return element.CurrentBoundingRectangle;
        }

        /// <summary>
        /// Converts the left/top/right/bottom rectangle and passes it through
        /// ScreenHelper.ScaleToScreenDpi.
        /// </summary>
        public Rectangle GetPositionRectangle()
        {
            return ScreenHelper.ScaleToScreenDpi(CommonMethods.FromLTRB(element.CurrentBoundingRectangle));
        }

        /// <summary>
        /// Uses only the plain TextPattern and returns the first visible range, or null when there
        /// is no element or no range array.
        /// </summary>
        public IUIAutomationTextRange? GetTextRange()
        {
            if (element != null)
            {
                var textPattern = element.GetCurrentPattern(UIA_PatternIds.UIA_TextPatternId) as IUIAutomationTextPattern;
                var rangeArray = textPattern.GetVisibleRanges();
                if (rangeArray != null)
                {
                    return rangeArray.GetElement(0);
                }
            }

            return null;
        }

        /// <summary>
        /// Moves one cloned cursor by the difference from the previous start instead of starting
        /// from the document start each time. For example, start 4 moves it 4 characters; a
        /// following start 10 moves it only 6 more. ResetCurrentTextRange must be called when the
        /// text changes so the cursor is cloned again from _currentTextRange. It returns UIA's
        /// bounding-rectangle array (four doubles per rectangle), or null on an exception.
        /// </summary>
        public Array GetRangePosition(int start, int end, string word)
        {
            try
            {
                if (clonedRangeForPosi == null)
                {
                    clonedRangeForPosi = _currentTextRange.Clone();
                    lastmoveForPosi = 0;
                }

                clonedRangeForPosi.Move(TextUnit.TextUnit_Character, (start - lastmoveForPosi));

                lastmoveForPosi = start;
                clonedRangeForPosi.MoveEndpointByRange(
                    TextPatternRangeEndpoint.TextPatternRangeEndpoint_End,
                    clonedRangeForPosi,
                   TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);
                clonedRangeForPosi.MoveEndpointByUnit(
                    TextPatternRangeEndpoint.TextPatternRangeEndpoint_End,
                    TextUnit.TextUnit_Character,
                    end - start);
                return clonedRangeForPosi.GetBoundingRectangles();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Positions the phrase like Replace but on the freshly fetched visible range, with no
        /// trimming of leading characters. When a read of the same length differs, it shifts right
        /// up to five times; if none match, it still measures the last shifted range. It returns an
        /// empty list on an exception.
        /// </summary>
        public List<Rectangle> GetPositionInVisibleRange(int start, int end, int searchInRange, string originalPhrase)
        {
            var availablePositions = new List<Rectangle>();
            try
            {
                var visibleRange = _textPattern.GetVisibleRanges().GetElement(searchInRange);
                visibleRange.Move(TextUnit.TextUnit_Character, start);
                visibleRange.MoveEndpointByRange(
                    TextPatternRangeEndpoint.TextPatternRangeEndpoint_End,
                    visibleRange,
                    TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);
                visibleRange.MoveEndpointByUnit(
                    TextPatternRangeEndpoint.TextPatternRangeEndpoint_End,
                    TextUnit.TextUnit_Character,
                    end - start);

                if (visibleRange.GetText(-1) != originalPhrase && visibleRange.GetText(-1).Length == originalPhrase.Length)
                {
                    for (int t = 0; t < 5; t++)
                    {
                        visibleRange.Move(TextUnit.TextUnit_Character, 1);
                        visibleRange.MoveEndpointByRange(
                            TextPatternRangeEndpoint.TextPatternRangeEndpoint_End,
                             visibleRange,
                            TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start);
                        visibleRange.MoveEndpointByUnit(
                            TextPatternRangeEndpoint.TextPatternRangeEndpoint_End,
                            TextUnit.TextUnit_Character,
                            end - start);

                        if (visibleRange.GetText(-1) == originalPhrase)
                        {
                            break;
                        }
                    }
                }

                if (visibleRange != null && visibleRange.GetBoundingRectangles() is not null)
                {
                    availablePositions = CommonMethods.ConvertToRectangles(visibleRange.GetBoundingRectangles());
                }

                return availablePositions;
            }
            catch (Exception e)
            {
                Logger.Error($"ERROR {e.GetType()} ({originalPhrase}): {e.Message}");
            }

            return availablePositions;
        }

        /// <summary>
        /// Restarts the phrase search at the document start; it needs _textPattern from GetText.
        /// </summary>
        public void ResetDocumentRange()
        {
            searchRange = _textPattern.DocumentRange;
        }

        /// <summary>
        /// Searches forward, case-sensitively, from searchRange, then moves searchRange's start to
        /// the end of the hit. In "the cat the", two calls for "the" return the first and then the
        /// second occurrence. If no hit is found, it returns an empty list and leaves searchRange
        /// unchanged; only ArgumentException is caught.
        /// </summary>
        public List<Rectangle>? GetPositionInVisibleRange(string originalPhrase)
        {
            var availablePositions = new List<Rectangle>();
            try
            {
                var range = searchRange.FindText(originalPhrase, 0, 0);
                if (range != null)
                {
                    searchRange.MoveEndpointByRange(TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start, range, TextPatternRangeEndpoint.TextPatternRangeEndpoint_End);
                    availablePositions = CommonMethods.ConvertToRectangles(range.GetBoundingRectangles());
                    return availablePositions;
                }
            }
            catch (ArgumentException e)
            {
                Logger.Error("ERROR (" + originalPhrase + "): " + e.Message);
            }

            return availablePositions;
        }

        /// <summary>
        /// Forces the next GetRangePosition call to clone a new cursor from the document start.
        /// </summary>
        public void ResetCurrentTextRange()
        {
            clonedRangeForPosi = null;
            lastmoveForPosi = 0;
        }

        /// <summary>
        /// Resolves the name on every call, so it throws if that process has exited.
        /// </summary>
        public string GetCurrentApplicationName()
        {
            return Process.GetProcessById(currentProcessId).ProcessName;
        }

        public string GetBeforeLtApplicationName()
        {
            return beforeLtApplication;
        }

        /// <summary>
        /// Case-sensitive comparison with the enum name.
        /// </summary>
        public bool IsOutlook()
        {
            return GetCurrentApplicationName() == Common.Constants.EligibleProcessEnum.OUTLOOK.ToString();
        }

        /// <summary>
        /// Structure changes come from the parent window and are reported as PositionChanged. Text
        /// changes within 0.5 s of a Replace are dropped; the others are raised with an empty
        /// string, so subscribers must read the text again themselves.
        /// </summary>
        public void HandleAutomationEvent(IUIAutomationElement sender, int eventId)
        {
            switch (eventId)
            {
                case UIA_EventIds.UIA_StructureChangedEventId:
                    Logger.Info("Structure changed !");
                    PositionChanged?.Invoke();
                    break;
                case UIA_EventIds.UIA_Text_TextChangedEventId:
                    if (DateTime.Now.Subtract(LastReplaceTime).TotalSeconds > 0.5)
                        TextChanged?.Invoke("");
                    break;
                default:
                    Logger.Info("EVENT " + eventId);
                    break;
            }
        }

        public void HandlePropertyChangedEvent(IUIAutomationElement sender, int propertyId, object newValue)
        {
            switch (propertyId)
            {
                case UIA_PropertyIds.UIA_ScrollHorizontalScrollPercentPropertyId:
                    Scrolled?.Invoke();
                    break;
                case UIA_PropertyIds.UIA_ScrollVerticalScrollPercentPropertyId:
                    Scrolled?.Invoke();
                    break;
                default:
                    Logger.Info("Property changed : " + propertyId + " -> " + newValue);
                    break;
            }
        }

        /// <summary>
        /// Defaults to read-only. It becomes false only when the element has a TextPattern and the
        /// document range's attribute parses as a bool. Any value that does not parse, or an
        /// exception, leaves it true.
        /// </summary>
        public bool GetIsReadOnlyAttribute(IUIAutomationElement? textProvider)
        {
            var isReadOnly = true;
            try
            {
                if (textProvider != null &&
                    textProvider.GetCurrentPattern(UIA_PatternIds.UIA_TextPatternId) is IUIAutomationTextPattern textPattern)
                {
                    var readOnly = textPattern.DocumentRange.GetAttributeValue(UIA_AttributeIds.UIA_IsReadOnlyAttributeId);

                    if (readOnly != null && bool.TryParse(readOnly.ToString(), out var value))
                    {
                        isReadOnly = value;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to handle ReadOnlyAttribute");
            }

            return isReadOnly;
        }

        /// <summary>
        /// Installs the foreground hook at most once, limited to the tracked process and the thread
        /// of its main window. It does nothing when the process has no main window handle. Events
        /// arrive in WinEventCallback.
        /// </summary>
        private void SubscribeAdditionalForegroundListener()
        {
            if (!_hWinEventHookForeground.HasValue)
            {
                var process = Process.GetProcessById(currentProcessId);
                if (process == null)
                    return;

                _processWnd = process.MainWindowHandle;
                if (_processWnd == IntPtr.Zero)
                    return;

                var currentThreadId = WinHook.GetWindowThread(_processWnd);

                _hWinEventHookForeground = WinHook.WinEventHookOne(NativeMethods.SWEH_Events.EVENT_SYSTEM_FOREGROUND, _winEventDelegate, (uint)process.Id, currentThreadId);
            }
        }

        /// <summary>
        /// Clears the handle after unhooking, so a later subscribe can install the hook again.
        /// </summary>
        private void UnregisterAdditionalForegroundListener()
        {
            if (!_hWinEventHookForeground.HasValue)
                return;

            WinHook.WinEventUnhook(_hWinEventHookForeground.Value);
            _hWinEventHookForeground = null;
        }

        public event Scrolled? ScrollingStart;
        public event Scrolled? ScrollingEnd;

        /// <summary>
        /// Unhooks all three handles in one try, so an exception from one skips the rest and is
        /// only logged.
        /// </summary>
        private void UnsubscribeScrollChanges()
        {
            try
            {
                WinHook.WinEventUnhook(_hWinEventHookScrollingStart);
                WinHook.WinEventUnhook(_hWinEventHookScrollingEnd);
                WinHook.WinEventUnhook(_hWinEventHookLocationChange);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to unsubscribe from text changed event");
            }
        }

        /// <summary>
        /// Turns native scroll events into ScrollingStart and ScrollingEnd. Foreground events more
        /// than 0.5 s after the last Replace raise WindowChanged with the owning process name and
        /// the fixed name "WindowChanged".
        /// </summary>
        private void WinEventCallback(
            IntPtr hWinEventHook, NativeMethods.SWEH_Events eventType, IntPtr hWnd, NativeMethods.SWEH_ObjectId
                idObject,
            long idChild, uint dwEventThread, uint dwmsEventTime)
        {
            switch (eventType)
            {
                case NativeMethods.SWEH_Events.EVENT_SYSTEM_SCROLLINGSTART:
                    ScrollingStart?.Invoke();
                    break;
                case NativeMethods.SWEH_Events.EVENT_SYSTEM_SCROLLINGEND:
                    ScrollingEnd?.Invoke();
                    break;
                case NativeMethods.SWEH_Events.EVENT_SYSTEM_FOREGROUND:
                    if (DateTime.Now.Subtract(LastReplaceTime).TotalSeconds > 0.5)
                    {
                        uint processId = WinHook.GetWindowThreadProcessId(hWnd);
                        var process = Process.GetProcessById((int)processId);
                        WindowChanged?.Invoke(process.ProcessName, "WindowChanged");
                        Logger.Info("EVENT_SYSTEM_FOREGROUND");
                    }

                    break;
                default:
                    Logger.Debug("unknown event type : " + eventType);
                    break;
            }
        }
    }
}
