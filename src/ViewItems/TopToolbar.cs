/*
 * Window controls for the launcher: minimize through the injected IWindowController, fullscreen
 * toggle, and quit. Minimize and toggle disable all three buttons, then re-enable them one second
 * later, which absorbs rapid repeated clicks.
 */
using System;
using Interfaces.Native;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace ViewItems
{
    public class TopToolbar : MonoBehaviour
    {
        [SerializeField] private Button _minimizeButton;
        [SerializeField] private Button _toggleWindow;
        [SerializeField] private Button _closeButton;

        [Inject] private IWindowController _windowController;

        private void QuitGame()
        {
            // Buttons are disabled first so no further clicks register while the application shuts
            // down; Application.Quit does nothing in the editor.
            SetButtonsInteractable(false);
            Application.Quit();
        }

        private void SetButtonsInteractable(bool interactable)
        {
           _minimizeButton.interactable = interactable;
           _toggleWindow.interactable = interactable;
           _closeButton.interactable = interactable;
        }

        private void SetActiveByDelay()
        {
            // Emits once after one second and restores all three buttons.
            Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ =>
            {
                SetButtonsInteractable(true);
            });
        }
        
        private void Start()
        {
            _minimizeButton.onClick.AddListener(() =>
            {
                SetButtonsInteractable(false);
                SetActiveByDelay();
                _windowController.Minimize();
            });
            
            _toggleWindow.onClick.AddListener(() =>
            {
                SetButtonsInteractable(false);
                SetActiveByDelay();
                Screen.fullScreen = !Screen.fullScreen;
            });

            
            _closeButton.onClick.AddListener(QuitGame);
        }
    }
}
