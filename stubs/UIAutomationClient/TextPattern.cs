// Stand-in for Windows' UI Automation client (Interop.UIAutomationClient): elements over Windows Forms controls,
// and the text pattern of a TextBox or RichTextBox, with ranges over character offsets of the control's text.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Interop.UIAutomationClient
{
    public enum TextUnit
    {
        TextUnit_Character = 0
    }

    public enum TextPatternRangeEndpoint
    {
        TextPatternRangeEndpoint_Start = 0,
        TextPatternRangeEndpoint_End = 1
    }

    public interface IUIAutomationElement
    {
        int CurrentProcessId { get; }
        string CurrentName { get; }
        tagRECT CurrentBoundingRectangle { get; }
        object GetCurrentPropertyValue(int propertyId);
        object GetCurrentPattern(int patternId);
        void SetFocus();
    }

    public interface IUIAutomationTextPattern
    {
        IUIAutomationTextRange DocumentRange { get; }
        IUIAutomationTextRangeArray GetVisibleRanges();
    }

    public interface IUIAutomationTextPattern2 : IUIAutomationTextPattern
    {
    }

    public interface IUIAutomationTextRangeArray
    {
        int Length { get; }
        IUIAutomationTextRange GetElement(int index);
    }

    public interface IUIAutomationTextRange
    {
        string GetText(int maxLength);
        IUIAutomationTextRange Clone();
        int Move(TextUnit unit, int count);
        int MoveEndpointByUnit(TextPatternRangeEndpoint endpoint, TextUnit unit, int count);
        void MoveEndpointByRange(TextPatternRangeEndpoint srcEndPoint, IUIAutomationTextRange range, TextPatternRangeEndpoint targetEndPoint);
        IUIAutomationTextRange FindText(string text, int backward, int ignoreCase);
        void Select();
        double[] GetBoundingRectangles();
        object GetAttributeValue(int attributeId);
    }

    internal class Element : IUIAutomationElement
    {
        internal Element(Control control)
        {
            Control = control;
        }

        internal Control Control { get; }

        public int CurrentProcessId => Process.GetCurrentProcess().Id;

        public string CurrentName => Control.AccessibleName ?? Control.Name;

        public tagRECT CurrentBoundingRectangle
        {
            get
            {
                var r = Control.Parent == null ? Control.Bounds : Control.Parent.RectangleToScreen(Control.Bounds);
                return new tagRECT { left = r.Left, top = r.Top, right = r.Right, bottom = r.Bottom };
            }
        }

        public object GetCurrentPropertyValue(int propertyId)
        {
            switch (propertyId)
            {
                case UIA_PropertyIds.UIA_ControlTypePropertyId:
                    // Controls other than the three handled here give 0, which is no control type
                    // ID; UI Automation always reports a real control type, such as Pane.
                    return Control is RichTextBox ? UIA_ControlTypeIds.UIA_DocumentControlTypeId
                        : Control is TextBox ? UIA_ControlTypeIds.UIA_EditControlTypeId
                        : Control is Form ? UIA_ControlTypeIds.UIA_WindowControlTypeId : 0;
                case UIA_PropertyIds.UIA_NamePropertyId:
                    return CurrentName;
                default:
                    return CUIAutomation.NotSupported;
            }
        }

        public object GetCurrentPattern(int patternId)
        {
            var isText = patternId == UIA_PatternIds.UIA_TextPatternId || patternId == UIA_PatternIds.UIA_TextPattern2Id;
            // Only the two text patterns exist in this stub; UI Automation also gives a TextBox
            // the Value pattern, which here gives null.
            return isText && Control is TextBoxBase box ? new TextPattern(box) : null;
        }

        public void SetFocus()
        {
            Control.FindForm()?.Activate();
            Control.Focus();
        }
    }

    internal class TextPattern : IUIAutomationTextPattern2, IUIAutomationTextRangeArray
    {
        private readonly TextBoxBase _box;

        internal TextPattern(TextBoxBase box)
        {
            _box = box;
        }

        public IUIAutomationTextRange DocumentRange => new TextRange(_box, 0, _box.TextLength);

        /// <summary>
        /// One range: the lines that the box shows now.
        /// </summary>
        public IUIAutomationTextRangeArray GetVisibleRanges() => this;

        public int Length => 1;

        public IUIAutomationTextRange GetElement(int index)
        {
            var lastLine = _box.GetLineFromCharIndex(_box.GetCharIndexFromPosition(new Point(1, _box.ClientSize.Height - 1)));
            var end = lastLine + 1 < _box.Lines.Length ? _box.GetFirstCharIndexFromLine(lastLine + 1) : _box.TextLength;
            return new TextRange(_box, _box.GetFirstCharIndexFromLine(TextRange.FirstVisibleLine(_box)), end);
        }
    }

    internal class TextRange : IUIAutomationTextRange
    {
        private readonly TextBoxBase _box;
        private int _start;
        private int _end;

        internal TextRange(TextBoxBase box, int start, int end)
        {
            _box = box;
            _start = start;
            _end = end;
        }

        internal static int FirstVisibleLine(TextBoxBase box) => box.GetLineFromCharIndex(box.GetCharIndexFromPosition(new Point(1, 1)));

        public string GetText(int maxLength)
        {
            var text = _box.Text.Substring(_start, _end - _start);
            return maxLength >= 0 && text.Length > maxLength ? text.Substring(0, maxLength) : text;
        }

        public IUIAutomationTextRange Clone() => new TextRange(_box, _start, _end);

        /// <summary>
        /// Moves the start by count characters; a range that was not empty then spans one character.
        /// </summary>
        public int Move(TextUnit unit, int count)
        {
            var start = Clamp(_start + count);
            var moved = start - _start;
            _end = _end > _start ? Clamp(start + 1) : start;
            _start = start;
            return moved;
        }

        public int MoveEndpointByUnit(TextPatternRangeEndpoint endpoint, TextUnit unit, int count)
        {
            var from = endpoint == TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start ? _start : _end;
            var to = Clamp(from + count);
            SetEndpoint(endpoint, to);
            return to - from;
        }

        public void MoveEndpointByRange(TextPatternRangeEndpoint srcEndPoint, IUIAutomationTextRange range, TextPatternRangeEndpoint targetEndPoint)
        {
            var target = (TextRange)range;
            SetEndpoint(srcEndPoint, targetEndPoint == TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start ? target._start : target._end);
        }

        /// <summary>
        /// An endpoint moved past the other one takes that one along.
        /// </summary>
        private void SetEndpoint(TextPatternRangeEndpoint endpoint, int position)
        {
            if (endpoint == TextPatternRangeEndpoint.TextPatternRangeEndpoint_Start)
            {
                _start = position;
                _end = Math.Max(_end, position);
            }
            else
            {
                _end = position;
                _start = Math.Min(_start, position);
            }
        }

        public IUIAutomationTextRange FindText(string text, int backward, int ignoreCase)
        {
            var comparison = ignoreCase != 0 ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            var own = GetText(-1);
            var found = backward != 0 ? own.LastIndexOf(text, comparison) : own.IndexOf(text, comparison);
            return found < 0 ? null : new TextRange(_box, _start + found, _start + found + text.Length);
        }

        public void Select()
        {
            _box.Select(_start, _end - _start);
        }

        /// <summary>
        /// Left, top, width and height in screen pixels for each line that the range covers, where the box draws
        /// its characters.
        /// </summary>
        public double[] GetBoundingRectangles()
        {
            var text = _box.Text;
            var rectangles = new List<double>();
            for (var first = _start; first < _end; first++)
            {
                var line = _box.GetLineFromCharIndex(first);
                var last = first;
                while (last + 1 < _end && text[last + 1] != '\n' && _box.GetLineFromCharIndex(last + 1) == line)
                {
                    last++;
                }
                if (text[first] != '\n')
                {
                    var left = _box.PointToScreen(_box.GetPositionFromCharIndex(first));
                    var right = last + 1 < text.Length && _box.GetLineFromCharIndex(last + 1) == line
                        ? _box.PointToScreen(_box.GetPositionFromCharIndex(last + 1)).X
                        : _box.PointToScreen(_box.GetPositionFromCharIndex(last)).X
                          + TextRenderer.MeasureText(text[last].ToString(), _box.Font, Size.Empty, TextFormatFlags.NoPadding).Width;
                    rectangles.AddRange(new double[] { left.X, left.Y, right - left.X, _box.Font.Height });
                }
                first = last;
            }
            return rectangles.ToArray();
        }

        public object GetAttributeValue(int attributeId)
        {
            // Every attribute but read-only gives the not-supported value in this stub, while UI
            // Automation reports values such as the font name for a text box's range.
            return attributeId == UIA_AttributeIds.UIA_IsReadOnlyAttributeId ? _box.ReadOnly : CUIAutomation.NotSupported;
        }

        private int Clamp(int position) => Math.Max(0, Math.Min(_box.TextLength, position));
    }
}
