/*
 * Main screen. Initialize fills the app item, reveals the content container and hides the loading
 * overlay. SetLoadingActive switches the loading view and dimmer together, and SetInteractable
 * forwards to the item's button.
 */
using Data.Models;
using UniRx;
using UnityEngine;
using ViewItems;

namespace Views
{
    public class MainView : MonoBehaviour
    {
        [SerializeField] private AppItem _appItem;
        [SerializeField] private GameObject _loadingView;
        [SerializeField] private GameObject _dimmer;
        [SerializeField] private RectTransform _container;
        
        public void Initialize(VersionData versionData, ReactiveCommand reactiveCommand)
        {
            // The item is filled before the container is shown, so it never appears with stale
            // text.
            _appItem.Init(versionData, reactiveCommand);
            _container.gameObject.SetActive(true);
            SetLoadingActive(false);
        }
        
        public void SetLoadingActive(bool active)
        {
            _loadingView.SetActive(active);
            _dimmer.SetActive(active);
        }

        public void SetInteractable(bool interactable)
        {
            _appItem.SetButtonInteractable(interactable);
        }
    }
}
