/*
 * Update dialog driven by VersionData. Init fills the texts and chooses the buttons, and callers
 * report download progress and the outcome through SetProgress, ShowSuccess and ShowFail. The
 * _downloading and _succeed flags decide what each button click means and are changed only by
 * these methods and the click handlers. Expanding the release notes resizes the panel, capped at
 * PanelMaxHeight.
 */
using DG.Tweening;
using Data.Models;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Views
{
    public class UpdateView : Abstraction.MonoVisibilityStateScale
    {
        [SerializeField] private RectTransform _panel;
        [SerializeField] private RectTransform _progress;
        [SerializeField] private GameObject _success;
        [SerializeField] private GameObject _fail;
        [SerializeField] private GameObject _progressBar;
        [SerializeField] private TextMeshProUGUI _version;
        [SerializeField] private TextMeshProUGUI _appSize;
        [SerializeField] private TextMeshProUGUI _description;
        [SerializeField] private TextMeshProUGUI _whatNewText;
        [SerializeField] private TextMeshProUGUI _progressPercent;
        [SerializeField] private TextMeshProUGUI _greenButtonText;
        [SerializeField] private TextMeshProUGUI _grayButtonText;
        [SerializeField] private Button _greenButton;
        [SerializeField] private Button _grayButton;
        [SerializeField] private Button _closeButton;
        [SerializeField] private Button _whatNewButton;
        [SerializeField] private Button _backButton;

        /// <summary>
        /// Fires both to start a download and, after ShowSuccess, from the green "Launch" click.
        /// </summary>
        public ReactiveCommand UpdateCommand { get; } = new ReactiveCommand();
        public ReactiveCommand LaunchCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        
        /// <summary>
        /// Must run before any click or visibility change, because the handlers dereference
        /// _versionData.
        /// </summary>
        public void Init(VersionData data)
        {
            _versionData = data;
            _version.text = $"v{data.Version}";
            // The description holds the release notes shown when expanded; _whatNewText is the
            // collapsed summary.
            _description.text =  $"A new version is available. <u><color=#ffffff>What's new?</color></u>\n\n{data.ReleaseNotes}";
            _whatNewText.text = $"{data.Message}\nA new version is available. <u><color=#ffffff>What's new?";
            _whatNewButton.gameObject.SetActive(true);
            SetProgressActive(false);
            
            InitViewByData();
        }

        public void SetProgress(float progress)
        {
            // Progress 0–1 maps linearly to the bar width. For example, 0.5 gives 265.865 and
            // "50%". The int cast truncates, so 0.999 shows "99%". The 0.05 s tween smooths the
            // jumps.
            _progress.DOSizeDelta(_progress.sizeDelta.SetX(531.73f * progress), 0.05f);
            _progressPercent.text = $"{(int)(progress * 100)}%";
        }

        public void ShowSuccess()
        {
            ClearStatusContainer();
            _success.SetActive(true);
            _greenButton.gameObject.SetActive(true);
            _grayButton.gameObject.SetActive(false);
            SetProgressActive(false);
            _greenButtonText.text = "Launch";
            _downloading = false;
            // Makes the next green click fire UpdateCommand directly instead of restarting the
            // download UI.
            _succeed = true;
        }
        
        public void ShowFail()
        {
            ClearStatusContainer();
            _fail.SetActive(true);
            SetProgressActive(false);
            // Restores Update/Skip, or Update alone when forced, then relabels green as "Try
            // Again".
            InitViewByData();
            _greenButtonText.text = "Try Again";
            _downloading = false;
        }

        public void SetAppSize(int size)
        {
            _appSize.enabled = true;
            // Shown as whole megabytes, for example 120 → "120MB".
            _appSize.text = size + "MB";
        }

        /// <summary>
        /// Collapses the release notes first so the panel returns to its base size.
        /// </summary>
        private void ClearStatusContainer()
        {
            if (_releaseNotesVisible)
            {
                ToggleReleaseNotes();
            }
            _description.enabled = false;
            _whatNewButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Public so the visibility handler in Start can call it. On the download path the green
        /// button is hidden, gray becomes "Cancel" and the bar resets to zero before UpdateCommand
        /// fires.
        /// </summary>
        public void GreenButtonClicked()
        {
            if (_succeed)
            {
                UpdateCommand.Execute();
                return;
            }
            _greenButton.gameObject.SetActive(false);
            _success.SetActive(false);
            _fail.SetActive(false);
            _grayButton.gameObject.SetActive(true);
            _grayButtonText.text = "Cancel";
            SetProgressActive(true);
            ClearStatusContainer();
            UpdateCommand.Execute();
            // Makes the next gray click cancel rather than launch.
            _downloading = true;
        }

        /// <summary>
        /// The progress bar and size label take turns occupying the same spot. Showing the bar
        /// resets its fill width to zero.
        /// </summary>
        private void SetProgressActive(bool active)
        {
            _progressBar.SetActive(active);
            _appSize.gameObject.SetActive(!active);
            if (active)
            {
                _progress.sizeDelta = _progress.sizeDelta.SetX(0);
            }
        }
        
        /// <summary>
        /// Gray means "Cancel" while downloading; otherwise it is "Skip" and fires LaunchCommand.
        /// </summary>
        private void GrayButtonClicked()
        {
            if (_downloading)
            {
                CancelDownloading();
                return;
            }
            LaunchCommand.Execute();
        }

        private void CancelDownloading()
        {
            // Guard so the close button can call this when nothing is downloading.
            if (!_downloading) return;
            
            _greenButton.gameObject.SetActive(true);
            _grayButton.gameObject.SetActive(true);
            _whatNewButton.gameObject.SetActive(true);
            SetProgressActive(false);
            CancelCommand?.Execute();
            InitViewByData();
            // Applied after InitViewByData, which may have shown gray; on first launch Skip stays
            // hidden.
            if (_versionData.FirstLaunch)
            {
                _grayButton.gameObject.SetActive(false);
            }
            _downloading = false;
        }

        private void InitViewByData()
        {
            // A forced update hides Skip. The gray label is set only in the optional case.
            if (_versionData.ForceUpdate)
            {
                _greenButton.gameObject.SetActive(true);
                _grayButton.gameObject.SetActive(false);
                _greenButtonText.text = "Update";
            }
            else
            {
                _greenButton.gameObject.SetActive(true);
                _grayButton.gameObject.SetActive(true);
                _greenButtonText.text = "Update";
                _grayButtonText.text = "Skip";
                
            }
        }

        private void ToggleReleaseNotes()
        {
            _releaseNotesVisible = !_releaseNotesVisible;
            if (_releaseNotesVisible)
            {
                _description.GetComponent<ContentSizeFitter>().enabled = true;
                
                // Waits one frame so ContentSizeFitter has applied the text height. Example with a
                // base panel height of 500: a 400-high description gives 500+400−30 = 870 > 760,
                // so the description is fixed at 760−500+30 = 290 and the panel at 760. A 200-high
                // description gives a 670 panel.
                Observable.NextFrame().Subscribe(_ =>
                {
                    var descriptionHeight = _description.rectTransform.sizeDelta.y;
                    if (_panelSize.y + descriptionHeight - 30 > PanelMaxHeight)
                    {
                        _description.GetComponent<ContentSizeFitter>().enabled = false;
                        _description.rectTransform.sizeDelta =
                            _description.rectTransform.sizeDelta.SetY(PanelMaxHeight - _panelSize.y + 30);
                        _panel.sizeDelta = _panelSize.SetY(PanelMaxHeight);
                    }
                    else
                    {
                        _panel.sizeDelta = _panelSize.SetY(_panelSize.y + descriptionHeight - 30);
                    }
                });
            }
            else
            {
                // Collapsing restores the size captured in Start.
                _panel.sizeDelta = _panelSize;
            }

            _description.enabled = _releaseNotesVisible;
            _whatNewText.enabled = !_releaseNotesVisible;
            _backButton.gameObject.SetActive(_releaseNotesVisible);
        }

        private void Start()
        {
            // Captured once as the collapsed base size, so the panel must be collapsed when Start
            // runs.
            _panelSize = _panel.sizeDelta;
            _closeButton.onClick.AddListener(() =>
            {
                Hide();
                // The dialog hides first; CancelDownloading then does nothing unless a download is
                // running.
                CancelDownloading();
            });
            _whatNewButton.onClick.AddListener(ToggleReleaseNotes);
            _backButton.onClick.AddListener(ToggleReleaseNotes);
            _greenButton.onClick.AddListener(GreenButtonClicked);
            _grayButton.onClick.AddListener(GrayButtonClicked);

            // Skips the first value Visible emits, so only later changes react. Becoming visible
            // on first launch starts the update without a click.
            Visible.Skip(1).Subscribe(b =>
            {
                if(b && _versionData.FirstLaunch)
                    GreenButtonClicked();
            });
        }

        private VersionData _versionData;
        private Vector3 _panelSize;
        /// <summary>
        /// Upper bound on panel height while the notes are expanded.
        /// </summary>
        private const float PanelMaxHeight = 760;
        private bool _releaseNotesVisible;
        private bool _downloading;
        private bool _succeed;
    }
}
