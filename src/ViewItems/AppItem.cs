/*
 * Displays one app's version and message and binds a launch command to its button. Each Init, and
 * destroying the object, first disposes the previous binding, so only one command drives the
 * button at a time.
 */
using System;
using Data.Models;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace ViewItems
{
    public class AppItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _versionText;
        [SerializeField] private TextMeshProUGUI _description;
        [SerializeField] private TextMeshProUGUI _buttonText;
        [SerializeField] private Button _button;

        private IDisposable _launchCommandDisposable;

        public void Init(VersionData versionData, ReactiveCommand launchCommand)
        {
            // Prevents a repeated Init from leaving an older command attached to the same button.
            DisposeCommands();
            
            // CurrentVersion is preferred, with Version as the fallback. For example, a null
            // CurrentVersion and a Version of "1.2" show "v1.2".
            _versionText.text = $"v{versionData.CurrentVersion ?? versionData.Version}";
            _description.text = versionData.Message;
            
            // UniRx BindTo makes clicks execute the command and ties the button's interactable
            // state to the command's CanExecute.
            _launchCommandDisposable = launchCommand.BindTo(_button);
        }

        public void SetButtonInteractable(bool interactable)
        {
            _button.interactable = interactable;
        }
        
        private void DisposeCommands()
        {
            _launchCommandDisposable?.Dispose();
        }

        private void OnDestroy()
        {
            DisposeCommands();
        }
    }
}
