/*
 * Declares an interface with one method, PerformAction, which takes no arguments and returns
 * nothing.
 */
namespace Melreren.WPF.Controls {
	public interface IDeferredAction {
		#region Members

		void PerformAction();

		#endregion
	}
}
