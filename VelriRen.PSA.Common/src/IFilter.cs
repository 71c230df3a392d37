/*
 * Contract for a positioned filter input that returns its value as a string, can reset to a
 * default and raises key-down events.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VelriRen.PSA.Common
{
	public interface IFilter
	{
		int Top { get; set; }

		int Left { get; set; }

		Point OriginalPosition { get; set; }

		bool IsDefault { get; }

		string FieldName { get; set; }

		event KeyEventHandler KeyDown;

		void SetDefault();

		string GetValue();

		void ClearValue();

		void SetFocus();
	}
}
