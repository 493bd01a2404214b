/*
 * Minimizes the window through the native HideMacOsWindow call. Fullscreen is turned off first,
 * and the hide runs after a one-second timer. If the window had been fullscreen, a per-frame
 * watcher restores fullscreen on the first frame the application has focus again, then disposes
 * itself.
 */
using System;
using System.Runtime.InteropServices;
using Interfaces.Native;
using UniRx;
using UnityEngine;

namespace Controllers.Native
{
    public class WindowController : IWindowController
    {
        private IDisposable _disposable;
        
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);
        
        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        [DllImport("WindowMinimizer")]
        private static extern void HideMacOsWindow();

        public void Minimize()
        {
            bool wasFullScreen = Screen.fullScreen;

            if (wasFullScreen)
            {
                Screen.fullScreen = false;
            }
            
            Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ =>
            {
                HideMacOsWindow();
                // Disposes any restore watcher left from an earlier Minimize, so only one watcher
                // polls at a time.
                _disposable?.Dispose();
                if (wasFullScreen)
                {
                    _disposable = Observable.EveryUpdate().Subscribe(__ =>
                    {
                        if (Application.isFocused)
                        {
                            Screen.fullScreen = true;
                            _disposable?.Dispose();
                        }
                    });
                }
            });
        }
    }
}
