/*
 * Once the control loads, animates the progress bar from 0 to 100 over the data context's
 * MilliSecsToShow, then calls OnElapsed on a background task.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace ToolControlGUI.Shared
{
	/// <summary>
	/// Interaction logic for ProgressBarAnimatedView.xaml
	/// </summary>
	public partial class ProgressBarAnimatedView : UserControl
	{
		private IProgressBarAnimated mDataContext;
		private DoubleAnimation mAnimation;

		public ProgressBarAnimatedView()
		{
			InitializeComponent();
		}

		private void OnControlLoaded(object sender, RoutedEventArgs e)
		{
			// The DataContext must implement IProgressBarAnimated, or this cast throws.
			mDataContext = (IProgressBarAnimated)((UserControl)sender).DataContext;
			mAnimation = new DoubleAnimation(0, 100, new Duration(TimeSpan.FromMilliseconds(mDataContext.MilliSecsToShow)));
			mAnimation.Completed += OnAnimationCompleted;
			TheProgressBar.BeginAnimation(RangeBase.ValueProperty, mAnimation);
		}

		private void OnAnimationCompleted(object sender, EventArgs e)
		{
			// Detached so the handler runs only once per animation.
			mAnimation.Completed -= OnAnimationCompleted;
			// OnElapsed runs off the UI thread, with its exceptions logged.
			ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => {
				mDataContext.OnElapsed();
			});
		}
	}
}
