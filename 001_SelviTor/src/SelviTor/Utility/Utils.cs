/*
 * Reflection-based dispatch of a public method by name and argument types, plus a Documents folder
 * path derived from the application's data path. The single-result TryDispatch overload discards
 * the return value of the other.
 */
using UnityEngine;
using System;
using System.Reflection;
using UnityEngine.UI;
#pragma warning disable 0414

namespace SelviTor.Utility
{
    public static class Utils
    {
        public static bool TryDispatch(this object obj, string method, params object[] param)
        {
            object returnValue;
            return TryDispatch(obj, method, out returnValue, param);
        }

        public static bool TryDispatch(object obj, string method, out object returnvalue, params object[] param)
        {
            // Parameter types come from the arguments' runtime types, so GetMethod needs a public
            // overload with exactly those types, and every argument must be non-null.
            var paramTypes = new Type[param.Length];
            for (int i = 0; i < paramTypes.Length; i++)
            {
                paramTypes[i] = param[i].GetType();
            }
            var methodInfo = obj.GetType().GetMethod(method, paramTypes);
            if (methodInfo == null)
            {
                returnvalue = null;
                return false; //method not found.
            }
            returnvalue = methodInfo.Invoke(obj, param);
            return true;
        }

        public static string DocumentsPath
        {
            // For a dataPath of /a/b/Assets, dropping 5 characters gives /a/b/A, cutting at the
            // last slash gives /a/b, and the result is /a/b/Documents/.
            get { var path = Application.dataPath.Substring(0, Application.dataPath.Length - 5);
                path = path.Substring(0, path.LastIndexOf('/'));
                return path + "/Documents/";
            }
        }

        public static string GetDocumentPath(string name)
        {
            return DocumentsPath + name;
        }
    }
}
