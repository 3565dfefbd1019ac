/*
 * Supplies a prompt and a duration, 10000 ms by default, to the animated progress bar view; when
 * the view reports that time has elapsed, the overlay finishes and the callback runs. On
 * activation it can optionally request that the prompt be spoken once.
 */
using System;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
	public class ProgressBarOverlayVM : AbstractOverlayVM, IProgressBarAnimated
	{
		private readonly Action mCallback;
		private readonly bool mSpeakUserPrompt;

		public string UserPromptText { get; }
		public double MilliSecsToShow { get; }

		public ProgressBarOverlayVM(string userPrompt, Action callback, IDisplayManagerInfo info, int milliSecToShow = 10000, bool speakUserPrompt = false) : base(info, HelpMenuKey.Undefined)
		{
			UserPromptText = userPrompt;
			MilliSecsToShow = milliSecToShow;
			mCallback = callback;
			mSpeakUserPrompt = speakUserPrompt;
		}

		public override void Activate()
		{
			if (mSpeakUserPrompt)
				Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.None, UserPromptText, SoundInfo.PlayOptions.Once));
			base.Activate();
		}

		public void OnElapsed()
		{
			Finish();
		}

		private void Finish()
		{
			// Finishes before the callback, so the callback sees the overlay closed.
			OnFinished();
			mCallback?.Invoke();
		}
	}
}
