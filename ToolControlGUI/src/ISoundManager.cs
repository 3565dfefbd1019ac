/*
 * Disposable sound service whose one operation turns the nag setting on or off.
 */
using System;

namespace ToolControlGUI
{
    public interface ISoundManager : IDisposable
    {
        void ChangeNagSetting(bool enabled);
    }
}
