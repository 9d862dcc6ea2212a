/*
 * Pairs a visible text range with its index, the index that Replace and GetPositionInVisibleRange
 * take.
 */
using Interop.UIAutomationClient;

namespace DesktopErrorFinder.UIAccess.model
{
    public class TextRangeElement
    {
        public TextRangeElement(int position, IUIAutomationTextRange textRange)
        {
            this.position = position;
            this.textRange = textRange;
        }

        public int position { get; }
        public IUIAutomationTextRange textRange { get; }
    }
}
