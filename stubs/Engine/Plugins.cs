// Stand-ins of the input system and of the plug-ins the scripts call: the file dialogs (SFB,
// SimpleFileBrowser, NativeFilePicker), the ReorderableList of UnityEngine.UI.Extensions, and the
// namespaces the scripts only import. A dialog prints its title and reads the answer from the next
// input line: one path, or several joined by '|'; an empty line cancels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public class InputControl
    {
        public string path { get; internal set; }
    }

    public class InputAction
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        private readonly string binding;

        /// <summary>
        /// The name and type are dropped and only the binding is kept, unlike the input system,
        /// where an action keeps both.
        /// </summary>
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.binding = binding;
        }

        public struct CallbackContext
        {
            public InputControl control { get; internal set; }
        }

        public event Action<CallbackContext> performed;

        public void Enable()
        {
            if (!enabledActions.Contains(this))
            {
                enabledActions.Add(this);
            }
        }

        public void Disable()
        {
            enabledActions.Remove(this);
        }

        /// <summary>A key press: every enabled action bound to the control is performed.</summary>
        internal static void Perform(string controlPath)
        {
            foreach (InputAction action in enabledActions.Where(a => a.binding == controlPath).ToList())
            {
                CallbackContext context = new CallbackContext { control = new InputControl { path = "/" + controlPath.Trim('<').Replace(">", "") } };
                action.performed?.Invoke(context);
            }
        }
    }
}

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        internal static string Ask(string kind, string title, string filters)
        {
            Console.WriteLine($"[{kind}] {title} ({filters}); type a path, several joined by '|', or an empty line to cancel:");
            return Console.In.ReadLine() ?? "";
        }

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            return OpenFilePanel(title, directory, string.IsNullOrEmpty(extension) ? null : new[] { new ExtensionFilter("", extension) }, multiselect);
        }

        /// <summary>
        /// The directory is ignored: the prompt shows only the title and the filters.
        /// </summary>
        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            string filters = extensions == null ? "all files" : string.Join("; ", extensions.Select(e => (e.Name + " " + string.Join(",", e.Extensions)).Trim()));
            string answer = Ask(multiselect ? "open files" : "open file", title, filters);
            string[] paths = answer.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            return multiselect ? paths : paths.Take(1).ToArray();
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            return Ask("save file", title, defaultName + "." + extension);
        }
    }
}

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public class Filter
        {
            internal readonly string name;
            internal readonly string[] extensions;

            public Filter(string name, params string[] extensions)
            {
                this.name = name;
                this.extensions = extensions;
            }
        }

        private static Filter[] filters = new Filter[0];
        private static string defaultFilter;

        public static bool Success { get; private set; }
        public static string[] Result { get; private set; }

        /// <summary>
        /// The showAllFilesFilter argument is ignored; only the given filters are listed.
        /// </summary>
        public static void SetFilters(bool showAllFilesFilter, params Filter[] filters)
        {
            FileBrowser.filters = filters;
        }

        public static bool SetDefaultFilter(string defaultFilter)
        {
            FileBrowser.defaultFilter = defaultFilter;
            return true;
        }

        /// <summary>
        /// The folderMode and initialPath arguments are ignored, so the typed answer is taken as it
        /// stands.
        /// </summary>
        public static IEnumerator WaitForLoadDialog(bool folderMode = false, bool allowMultiSelection = false, string initialPath = null, string title = "Load", string loadButtonText = "Select")
        {
            yield return null;
            string list = string.Join("; ", filters.Select(f => f.name + " " + string.Join(",", f.extensions)));
            string answer = SFB.StandaloneFileBrowser.Ask(loadButtonText, title, list + (defaultFilter == null ? "" : "; default " + defaultFilter));
            string[] paths = answer.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            Result = allowMultiSelection ? paths : paths.Take(1).ToArray();
            Success = Result.Length > 0;
        }
    }
}

public static class NativeFilePicker
{
    public enum Permission
    {
        Denied = 0,
        Granted = 1,
        ShouldAsk = 2
    }

    public delegate void FilePickedCallback(string path);

    internal static Permission permission = Permission.ShouldAsk;

    public static Permission CheckPermission()
    {
        return permission;
    }

    /// <summary>The device's permission prompt: "y" allows access to files.</summary>
    public static Permission RequestPermission()
    {
        Console.WriteLine("[permission] Allow access to files? (y/n)");
        permission = (Console.In.ReadLine() ?? "").Trim().ToLowerInvariant() == "y" ? Permission.Granted : Permission.Denied;
        return permission;
    }

    /// <summary>
    /// The callback runs even when permission is denied, and a cancel passes an empty string rather
    /// than null, as the plug-in does.
    /// </summary>
    public static Permission PickFile(FilePickedCallback callback, params string[] allowedFileTypes)
    {
        string answer = SFB.StandaloneFileBrowser.Ask("pick file", "Pick a file", string.Join(",", allowedFileTypes));
        callback(answer.Split('|')[0]);
        return permission;
    }
}

namespace UnityEngine.UI.Extensions
{
    public struct ReorderableListEventStruct
    {
        public GameObject DroppedObject;
        public int FromIndex;
        public ReorderableList FromList;
        public int ToIndex;
        public ReorderableList ToList;
    }

    public class ReorderableList : MonoBehaviour
    {
        [Serializable]
        public class ReorderableListHandler : UnityEvent<ReorderableListEventStruct>
        {
        }

        public int maxItems = int.MaxValue;
        public ReorderableListHandler OnElementDropped = new ReorderableListHandler();

        /// <summary>The list's elements sit in its ScrollRect's content.</summary>
        public RectTransform Content
        {
            get { return GetComponent<ScrollRect>().content; }
        }

        /// <summary>A drag of an element into this list at an index. A disabled list or element
        /// doesn't drag; a full list takes no more and the element stays where it was.</summary>
        internal bool Drop(GameObject element, int index)
        {
            ReorderableList from = element.transform.parent == null ? null : element.transform.parent.GetComponentInParent<ReorderableList>();
            ReorderableListElement handle = element.GetComponent<ReorderableListElement>();
            if (handle == null || !handle.enabled || from == null || !from.enabled)
            {
                Debug.Log("The element can't be dragged.");
                return false;
            }
            int fromIndex = element.transform.GetSiblingIndex();
            if (from != this && Content.childCount >= maxItems)
            {
                Debug.Log("The list is full; the element goes back.");
                return false;
            }
            element.transform.SetParent(Content, false);
            element.transform.SetSiblingIndex(index);
            OnElementDropped.Invoke(new ReorderableListEventStruct
            {
                DroppedObject = element,
                FromIndex = fromIndex,
                FromList = from,
                ToIndex = element.transform.GetSiblingIndex(),
                ToList = this
            });
            return true;
        }
    }

    public class ReorderableListElement : MonoBehaviour
    {
    }
}

namespace UnityEngine.Rendering
{
    internal static class Placeholder
    {
    }
}

namespace Ookii.Dialogs
{
    internal static class Placeholder
    {
    }
}
