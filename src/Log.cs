using UnityEngine;

public static class Log
{
    public static void Info(string message)
    {
        #if UNITY_EDITOR || DEVELOPMENT_BUILD
        Debug.Log($"<b>[{System.DateTime.Now}]</b> {message}");
        #endif
    }

    public static void Error(string message)
    {
    }

    public static void Warning(string message)
    {
        #if UNITY_EDITOR || DEVELOPMENT_BUILD
        Debug.LogWarning(message);
        #endif
    }

    public static void InfoColor(string text, string sender = "", Color color = new Color())
    {
#if UNITY_EDITOR || DEVELOPMENT_BUILD

        string dateTime = System.DateTime.Now.TimeOfDay.ToString("hh\\:mm\\:ss\\:fffffff");

        if (string.IsNullOrEmpty(sender))
            Debug.Log($"<color=#{ColorUtility.ToHtmlStringRGBA(color)}><b>[{dateTime}]</b> {text}</color>");
        else
            Debug.Log($"<color=#{ColorUtility.ToHtmlStringRGBA(color)}><b>({sender}) [{dateTime}]</b> {text}</color>");
#endif
    }
}
