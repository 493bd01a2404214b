/*
 * Holds one static header dictionary that starts empty and is shared by every subclass.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseService
{
    private static readonly Dictionary<string, string> _defaultRequestHeaders = new Dictionary<string, string>();
    public static Dictionary<string, string> DefaultRequestHeaders { get {return _defaultRequestHeaders; } }
}
