/*
 * Lays out child elements left to right in rows and starts a new row when the next child would
 * pass the available width, then shifts each row left, centre or right by
 * HorizontalContentAlignment. MeasureOverride and ArrangeOverride apply the same line-breaking
 * rule, so the two must be changed together or arranged rows will not match the measured size.
 * ArrangeOverride tracks the index range of each row and passes it to ArrangeLine, which places
 * the children. A child wider than the available width always gets a row of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace QTSAKlient2.Utils
{
	public class AlignableWrapPanel : Panel
	{
		/// <summary>
		/// AffectsArrange without AffectsMeasure: alignment moves children inside a row but never
		/// changes the panel's size, so only arrange is re-run.
		/// </summary>
		public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), 
			typeof(AlignableWrapPanel), new FrameworkPropertyMetadata(HorizontalAlignment.Left, FrameworkPropertyMetadataOptions.AffectsArrange));

		public HorizontalAlignment HorizontalContentAlignment
		{
			get { return (HorizontalAlignment) GetValue(HorizontalContentAlignmentProperty); }
			set { SetValue(HorizontalContentAlignmentProperty, value); }
		}

		protected override Size MeasureOverride(Size constraint)
		{
			var curLineSize = new Size();
			var panelSize = new Size();

			foreach (UIElement child in InternalChildren)
			{
				child.Measure(constraint);
				var sz = child.DesiredSize;

				// With an infinite constraint width this comparison is never true, so every child
				// goes on one row.
				if (curLineSize.Width + sz.Width > constraint.Width)
				{
					panelSize.Width = System.Math.Max(curLineSize.Width, panelSize.Width);
					panelSize.Height += curLineSize.Height;
					curLineSize = sz;

					// The oversized child is counted as a finished row and the current row is
					// reset to empty, so the next child starts a fresh row.
					if (sz.Width > constraint.Width)
					{
						panelSize.Width = System.Math.Max(sz.Width, panelSize.Width);
						panelSize.Height += sz.Height;
						curLineSize = new Size();
					}
				}
				else
				{
					curLineSize.Width += sz.Width;
					curLineSize.Height = System.Math.Max(sz.Height, curLineSize.Height);
				}
			}

			// Adds the last open row; with no children the panel asks for 0 x 0.
			panelSize.Width = System.Math.Max(curLineSize.Width, panelSize.Width);
			panelSize.Height += curLineSize.Height;
			return panelSize;
		}

		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			int firstInLine = 0;
			var curLineSize = new Size();
			double accumulatedHeight = 0;
			UIElementCollection children = InternalChildren;

			for (int i = 0; i < children.Count; i++)
			{
				Size sz = children[i].DesiredSize;

				if (curLineSize.Width + sz.Width > arrangeBounds.Width)
				{
					ArrangeLine(accumulatedHeight, curLineSize, arrangeBounds.Width, firstInLine, i);
					accumulatedHeight += curLineSize.Height;
					curLineSize = sz;

					if (sz.Width > arrangeBounds.Width)
					{
						// The oversized child is placed alone on its line; firstInLine then
						// starts after it.
						ArrangeLine(accumulatedHeight, sz, arrangeBounds.Width, i, i + 1);
						accumulatedHeight += sz.Height;
						curLineSize = new Size();
					}

					// After an oversized child the next row starts past it; otherwise the child
					// that did not fit starts the next row.
					firstInLine = sz.Width > arrangeBounds.Width ? i + 1 : i;
				}
				else
				{
					curLineSize.Width += sz.Width;
					curLineSize.Height = System.Math.Max(sz.Height, curLineSize.Height);
				}
			}

			// Skipped when the last child was oversized, because its row has already been
			// arranged.
			if (firstInLine < children.Count)
				ArrangeLine(accumulatedHeight, curLineSize, arrangeBounds.Width, firstInLine, children.Count);

			return arrangeBounds;
		}

		/// <summary>
		/// Arranges children start to end-1 as one row at height y; an empty range, as when the
		/// first child is oversized, places nothing.
		/// </summary>
		private void ArrangeLine(double y, Size lineSize, double boundsWidth, int start, int end)
		{
			double x = 0;

			// Example: bounds 300 and row width 200 give x = 50 for Center and 100 for Right; any
			// other value leaves x = 0.
			if (HorizontalContentAlignment == HorizontalAlignment.Center)
				x = (boundsWidth - lineSize.Width) / 2;
			else if (HorizontalContentAlignment == HorizontalAlignment.Right)
				x = boundsWidth - lineSize.Width;

			UIElementCollection children = InternalChildren;
			for (int i = start; i < end; i++)
			{
				UIElement child = children[i];
				// Each child's slot is as tall as the tallest child in its row.
				child.Arrange(new Rect(x, y, child.DesiredSize.Width, lineSize.Height));
				x += child.DesiredSize.Width;
			}
		}
	}
}
