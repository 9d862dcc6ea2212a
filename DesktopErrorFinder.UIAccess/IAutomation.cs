/*
 * Declares the callback delegates and the contract for a focus-tracking text-access layer. Its
 * events report text edits, layout or window moves, foreground switches and scrolling. Its calls
 * read the focused element's text, map character offsets or phrases to screen rectangles, and
 * replace text. In UIAutomationImplementation, Start begins focus tracking, and RegisterListener
 * is meant to follow once a supported element has been chosen.
 */
using System.Drawing;
using DesktopErrorFinder.UIAccess.model;
using Interop.UIAutomationClient;

namespace DesktopErrorFinder.UIAccess
{
    public delegate void TextChanged(string text);

    public delegate void PositionChanged();

    public delegate void WindowChanged(string application, string name = "");

    public delegate void Scrolled();

    public interface IAutomation
    {
        List<string> SupportedApplication { get; set; }
        IUIAutomationElement? SupportedElement { get; }
        IUIAutomationElement? CurrentElement { get; }
        event TextChanged TextChanged;
        event PositionChanged PositionChanged;
        event WindowChanged WindowChanged;
        event Scrolled Scrolled;
        void Start();
        string? GetText();
        List<TextRangeElement> GetTexts();
        string GetCurrentApplicationName();
        string GetBeforeLtApplicationName();
        bool IsOutlook();
        /// <summary>
        /// Locates a phrase by offsets inside one visible range; the overload below instead
        /// searches forward from the range set by ResetDocumentRange.
        /// </summary>
        List<Rectangle> GetPositionInVisibleRange(int start, int end, int searchInRange, string originalPhrase);
        Array GetRangePosition(int start, int end, string word);
        void ResetCurrentTextRange();
        bool Replace(int start, int end, int visibleRange, string originalPhrase, string replacement);
        tagRECT GetPosition();
        IUIAutomationTextRange? GetTextRange();
        IUIAutomationTextRangeArray GetVisibleRanges();
        bool GetIsReadOnlyAttribute(IUIAutomationElement textProvider);
        void UnRegisterListener();
        void RegisterListener();
        event Scrolled? ScrollingStart;
        event Scrolled? ScrollingEnd;
        Rectangle GetPositionRectangle();
        List<Rectangle>? GetPositionInVisibleRange(string originalPhrase);

        void ResetDocumentRange();
        bool CheckElement(IUIAutomationElement element);
        bool IsNotSupported(IUIAutomationElement element);
    }
}
