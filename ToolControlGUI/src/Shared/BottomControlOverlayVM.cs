/*
 * Ends the overlay when its content raises Finished. The overridden OnFinished detaches that
 * handler before calling the base, so the content no longer calls back into this overlay.
 */
using System;


namespace ToolControlGUI.Shared
{
	public class BottomControlOverlayVM : AbstractOverlayVM
	{
		public BottomControlOverlayVM(IDisplayManagerInfo info, IBottomControlOverlayContent theContent)
			: base(info, 0)
		{
			ContentVM = theContent;
			ContentVM.Finished += OnContentFinished;
		}

		public IBottomControlOverlayContent ContentVM
		{
			get;
		}

		private void OnContentFinished(object sender, EventArgs e)
		{
			OnFinished();
		}

		protected override void OnFinished()
		{
			ContentVM.Finished -= OnContentFinished;
			base.OnFinished();
		}
	}
}
