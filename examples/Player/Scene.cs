/*
 * Builds the launcher's interface as a tree of game objects, fills each component's private fields
 * by reflection, and then turns text output into a view of the screen. Build keeps the root
 * inactive while it creates nodes and sets fields, so no component is awoken before every
 * reference it holds is in place; only the final SetActive(true) sends Awake and OnEnable through
 * the tree. Click and LateUpdate both walk the same Visible enumeration, so a button can be
 * clicked only if Visible yields it, the same walk that lists it on the printed screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Abstraction;
using DI.Installers;
using Newtonsoft.Json.Linq;
using SyneLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ViewItems;
using Views;
using Zenject;

namespace Player
{
    /// <summary>
    /// Builds the launcher's scene as the scene file holds it, setting each serialized field as Unity's
    /// serializer would, and shows on standard output what the screen shows each time it changes.
    /// </summary>
    public class Scene : MonoBehaviour
    {
        /// <summary>
        /// RectTransforms whose sizeDelta LateUpdate prints; Build fills it with the update panel
        /// and the progress fill.
        /// </summary>
        private readonly List<RectTransform> _sizes = new List<RectTransform>();
        /// <summary>
        /// Last screen text printed. LateUpdate compares against it to print only on change, and
        /// because it starts null the first frame always prints.
        /// </summary>
        private string _shown;

        public static Scene Build()
        {
            var root = new GameObject("Scene", typeof(RectTransform));
            // The root starts inactive so every node made under it is inactive in the hierarchy.
            // AddComponent then sends no Awake or OnEnable, and those wait for SetActive(true) at
            // the end, when all fields are set.
            root.SetActive(false);
            var scene = root.AddComponent<Scene>();

            var config = ScriptableObject.CreateInstance<ServerConfig>();
            // Each property of ServerConfig.json sets the ServerConfig field of the same name,
            // converted to that field's type; a property name that no field has makes Field throw.
            foreach (var setting in JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerConfig.json"))).Properties())
                Serialize(config, setting.Name, setting.Value.ToObject(Field(typeof(ServerConfig), setting.Name).FieldType));
            var context = Node<SceneContext>("SceneContext", root);
            var installer = context.gameObject.AddComponent<MainInstaller>();
            context.MonoInstallers.Add(installer);

            var toolbar = Node<TopToolbar>("TopToolbar", root);
            Serialize(toolbar, "_minimizeButton", Button("Minimize", "_", toolbar));
            Serialize(toolbar, "_toggleWindow", Button("FullScreen", "[ ]", toolbar));
            Serialize(toolbar, "_closeButton", Button("Close", "X", toolbar));

            var mainView = Node<MainView>("MainView", root);
            var container = Node<RectTransform>("Container", mainView);
            // Inactive, so the app item and everything under it stay out of Visible and are
            // neither printed nor clickable.
            container.gameObject.SetActive(false);
            var appItem = Node<AppItem>("AppItem", container);
            Serialize(appItem, "_versionText", Node<TextMeshProUGUI>("AppVersion", appItem));
            Serialize(appItem, "_description", Node<TextMeshProUGUI>("AppDescription", appItem));
            var appButton = Button("AppButton", "Launch", appItem);
            Serialize(appItem, "_button", appButton);
            // includeInactive is true because nothing under the inactive root is active yet;
            // without it this lookup, and those for the update buttons' texts, would give null.
            Serialize(appItem, "_buttonText", appButton.GetComponentInChildren<TextMeshProUGUI>(true));
            var loading = Node<RectTransform>("Loading", mainView);
            var logo = Node<Logo>("Logo", loading);
            Serialize(logo, "_logo", Node<Image>("LogoImage", logo));
            Serialize(logo, "_curve", Node<Image>("Curve", logo));
            Serialize(logo, "_animatableCurve", Node<Image>("AnimatableCurve", logo));
            Serialize(logo, "_animate", true);
            var circle = Node<LoadingLogoAnimation>("Circle", loading);
            Serialize(circle, "_circle", circle.gameObject.AddComponent<Image>());
            Serialize(circle, "_animate", true);
            Node<TextMeshProUGUI>("LoadingText", loading).text = "Loading...";
            var dimmer = Node<Image>("Dimmer", mainView);
            Serialize(mainView, "_appItem", appItem);
            Serialize(mainView, "_loadingView", loading.gameObject);
            Serialize(mainView, "_dimmer", dimmer.gameObject);
            Serialize(mainView, "_container", container);

            var updateView = Node<UpdateView>("UpdateView", root);
            // Scale zero on x hides UpdateView and its whole subtree from Visible, even though it
            // is active.
            updateView.transform.localScale = Vector3.zero;
            var panel = Node<RectTransform>("Panel", updateView);
            // The panel is listed in _sizes, so its size is printed, here as "size Panel:
            // 900x480".
            panel.sizeDelta = new Vector2(900, 480);
            Serialize(updateView, "_panel", panel);
            Serialize(updateView, "_version", Node<TextMeshProUGUI>("Version", panel));
            var appSize = Node<TextMeshProUGUI>("AppSize", panel);
            // LateUpdate skips disabled texts, so AppSize and Description print only once
            // something enables them.
            appSize.enabled = false;
            Serialize(updateView, "_appSize", appSize);
            var description = Node<TextMeshProUGUI>("Description", panel);
            description.rectTransform.sizeDelta = new Vector2(800, 100);
            description.enabled = false;
            description.gameObject.AddComponent<ContentSizeFitter>().enabled = false;
            Serialize(updateView, "_description", description);
            Serialize(updateView, "_whatNewText", Node<TextMeshProUGUI>("WhatNewText", panel));
            Serialize(updateView, "_whatNewButton", Button("WhatNewButton", "What's new?", panel));
            var back = Button("BackButton", "Back", panel);
            // Inactive, so Back is neither printed nor clickable until it is activated.
            back.gameObject.SetActive(false);
            Serialize(updateView, "_backButton", back);
            var progressBar = Node<RectTransform>("ProgressBar", panel);
            var progress = Node<Image>("Progress", progressBar).rectTransform;
            // Starts 0 wide and 12 high, printed as "size Progress: 0x12".
            progress.sizeDelta = new Vector2(0, 12);
            Serialize(updateView, "_progressBar", progressBar.gameObject);
            Serialize(updateView, "_progress", progress);
            Serialize(updateView, "_progressPercent", Node<TextMeshProUGUI>("ProgressPercent", progressBar));
            Serialize(updateView, "_success", State("Success", "The update is installed.", panel));
            Serialize(updateView, "_fail", State("Fail", "The download failed.", panel));
            var green = Button("GreenButton", "Update", panel);
            var gray = Button("GrayButton", "Skip", panel);
            Serialize(updateView, "_greenButton", green);
            Serialize(updateView, "_greenButtonText", green.GetComponentInChildren<TextMeshProUGUI>(true));
            Serialize(updateView, "_grayButton", gray);
            Serialize(updateView, "_grayButtonText", gray.GetComponentInChildren<TextMeshProUGUI>(true));
            Serialize(updateView, "_closeButton", Button("CloseButton", "X", panel));

            // The installer gets its references last, once the config and both views exist; all of
            // them must be set before the activation below.
            Serialize(installer, "_serverConfig", config);
            Serialize(installer, "_mainView", mainView);
            Serialize(installer, "_updateView", updateView);
            scene._sizes.AddRange(new[] { panel, progress });
            // Each MonoBehaviour gets Awake and then OnEnable, object by object in depth-first
            // order of creation, so those on the SceneContext node run before any on the toolbar
            // or the views.
            root.SetActive(true);
            return scene;
        }

        /// <summary>Clicks the button of that name; a hidden or disabled button is not clicked.</summary>
        public void Click(string name)
        {
            // Visible yields nodes depth-first, so if two visible buttons share a name, the one
            // created first is clicked. The b != null test also drops destroyed buttons.
            var button = Visible(transform).Select(t => t.GetComponent<Button>()).FirstOrDefault(b => b != null && b.name == name);
            if (button == null)
                Console.WriteLine($"> {name}: no such button on the screen");
            else if (!button.IsInteractable())
                Console.WriteLine($"> {name}: disabled, not clicked");
            else
                button.OnPointerClick(null);
        }

        /// <summary>
        /// Prints the window mode, then one line per visible button, non-empty enabled text and
        /// tracked size, in tree order, but only when the result differs from the last print.
        /// </summary>
        private void LateUpdate()
        {
            var lines = new List<string> { "window: " + (Screen.fullScreen ? "full screen" : "windowed") };
            foreach (var t in Visible(transform))
            {
                var button = t.GetComponent<Button>();
                var text = t.GetComponent<TextMeshProUGUI>();
                // A button's label is the first active TextMeshProUGUI below it, so Minimize shows
                // as: button Minimize "_". Texts whose parent is a Button are skipped in the next
                // branch so that labels don't print twice.
                if (button != null)
                    lines.Add($"button {button.name} \"{Plain(button.GetComponentInChildren<TextMeshProUGUI>())}\"{(button.IsInteractable() ? "" : " (disabled)")}");
                else if (text != null && text.enabled && !string.IsNullOrEmpty(text.text) && t.parent.GetComponent<Button>() == null)
                    lines.Add($"text {text.name}: {Plain(text)}");
                // Only nodes put in _sizes are printed, with their sizes rounded; for example,
                // 450.6x12 becomes 451x12.
                if (_sizes.Contains(t))
                    lines.Add($"size {t.name}: {Math.Round(((RectTransform)t).sizeDelta.x)}x{Math.Round(((RectTransform)t).sizeDelta.y)}");
            }
            var shown = string.Join(Environment.NewLine, lines);
            if (shown == _shown) return;
            _shown = shown;
            Console.WriteLine("-- screen --" + Environment.NewLine + shown);
        }

        private static IEnumerable<Transform> Visible(Transform node)
        {
            // An inactive node, or one with x scale 0, ends its branch: neither it nor any
            // descendant is yielded.
            if (!node.gameObject.activeInHierarchy || node.localScale.x == 0) yield break;
            yield return node;
            foreach (Transform child in node)
                foreach (var t in Visible(child))
                    yield return t;
        }

        /// <summary>
        /// Removes everything between angle brackets and turns newlines into spaces, so
        /// "&lt;b&gt;New&lt;/b&gt;\nfixes" gives "New fixes"; a null text gives an empty string.
        /// </summary>
        private static string Plain(TextMeshProUGUI text) => Regex.Replace(text?.text ?? "", "<[^>]*>", "").Replace("\n", " ");

        private static T Node<T>(string name, Component parent) where T : Component => Node<T>(name, parent.gameObject);

        private static T Node<T>(string name, GameObject parent) where T : Component
        {
            var node = new GameObject(name, typeof(RectTransform));
            node.transform.SetParent(parent.transform);
            // Each node already has a RectTransform from the constructor, so for T = RectTransform
            // the existing one is returned instead of a second being added. Any other type is
            // added while the node, under the inactive root, is still inactive.
            return node.GetComponent<T>() ?? node.AddComponent<T>();
        }

        private static Button Button(string name, string label, Component parent)
        {
            var button = Node<Button>(name, parent);
            // Each button gets a child named Label holding its text. LateUpdate prints it as the
            // button's label, and Build reads it for the button text fields.
            Node<TextMeshProUGUI>("Label", button).text = label;
            return button;
        }

        private static GameObject State(string name, string message, Component parent)
        {
            // A node with a Message text that starts inactive, so neither the node nor its message
            // is printed or yielded by Visible until it is activated.
            var state = Node<RectTransform>(name, parent).gameObject;
            Node<TextMeshProUGUI>("Message", state).text = message;
            state.SetActive(false);
            return state;
        }

        /// <summary>
        /// Finds the field on the target's runtime type or a base class and sets it; a value that
        /// can't be assigned to the field's type makes SetValue throw.
        /// </summary>
        private static void Serialize(object target, string field, object value) => Field(target.GetType(), field).SetValue(target, value);

        /// <summary>The serialized field of that name, declared by the type or one of its base classes.</summary>
        private static FieldInfo Field(Type type, string name)
        {
            FieldInfo field;
            // GetField does not return private fields declared by a base class, so the search
            // climbs BaseType one class at a time. If no class has the field, type reaches null
            // and the next GetField call throws a NullReferenceException.
            while ((field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)) == null)
                type = type.BaseType;
            return field;
        }
    }
}
