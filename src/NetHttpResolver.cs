/*
 * Sends GET and POST web requests as coroutines on one hidden host object that persists across
 * scene loads, and reports each result through optional callbacks. Each public method builds the
 * request, starts DoRequest on the lazily created updater, and returns the request at once, before
 * it completes.
 */
using System;
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;

public static class NetHttpResolver
{
    static CommonCode.NetHttpUpdater updater;

    public static UnityWebRequest Get(string url, System.Action<UnityWebRequest> okFunc = null, System.Action<UnityWebRequest> errorFunc = null) {
        var webReq = UnityWebRequest.Get(url);
        Updater.StartCoroutine(DoRequest(webReq, okFunc, errorFunc));
        return webReq;
    }

    public static UnityWebRequest Post(string url, WWWForm form, System.Action<UnityWebRequest> okFunc = null, System.Action<UnityWebRequest> errorFunc = null) {
        var webReq = UnityWebRequest.Post(url, form);
        Updater.StartCoroutine(DoRequest(webReq, okFunc, errorFunc));
        return webReq;
    }

    public static UnityWebRequest Post(string url, string postData, System.Action<UnityWebRequest> okFunc = null, System.Action<UnityWebRequest> errorFunc = null) {
        var webReq = UnityWebRequest.Post(url, postData);
        Updater.StartCoroutine(DoRequest(webReq, okFunc, errorFunc));
        return webReq;
    }

    public static UnityWebRequest Post(string url, Dictionary<string, string> formFields, System.Action<UnityWebRequest> okFunc = null, System.Action<UnityWebRequest> errorFunc = null) {
        var webReq = UnityWebRequest.Post(url, formFields);
        Updater.StartCoroutine(DoRequest(webReq, okFunc, errorFunc));
        return webReq;
    }

    /// <summary>
    /// Creates the host GameObject on first use and marks it DontDestroyOnLoad so that running
    /// requests are not stopped by a scene load.
    /// </summary>
    static CommonCode.NetHttpUpdater Updater {
        get {
            if (null == updater) {
            var updaterObject = new GameObject("NetHttpUpdater");
                updater = updaterObject.AddComponent<CommonCode.NetHttpUpdater>();
                UnityEngine.Object.DontDestroyOnLoad(updaterObject);
            }
            return updater;
        }
    }
    
    private static IEnumerator DoRequest(UnityWebRequest webReq,  System.Action<UnityWebRequest> okFunc, System.Action<UnityWebRequest> errorFunc){
        // The using block disposes the request after the callback returns, so the callback is
        // where the response should be read; the handle returned to the caller is disposed once
        // DoRequest ends.
        using (webReq) {
            yield return webReq.Send();
            // Only network-level failures go to errorFunc; an HTTP error status is not a network
            // error, so such a response reaches okFunc.
            if (webReq.isNetworkError) {
                if (errorFunc != null) {
                    errorFunc(webReq);
                }
            } else {
                if (okFunc != null) {
                    okFunc(webReq);
                }
            }
        }
    }

}
