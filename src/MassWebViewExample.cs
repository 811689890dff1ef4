/*
 * Two actions on a web view: one preloads a fixed address, posting a form of default device data
 * from a singleton, and logs success or failure; the other shows the view and logs its start and
 * end.
 */
using UnityEngine;
using SolvaVo.Collections;

public class MassWebViewExample : MonoBehaviour
{
    public void PreloadWebView()
    {
        var url = "https://ads.example/ad";
        var formData = Singleton<MassPack>.Instance.DefaultDeviceServerDataForm();

        MassWebView.PreloadWebView(url, formData, () =>
           {
               Debug.Log("PreloadWebView success: " + url);
           }, () =>
           {
               Debug.Log("PreloadWebView failure: " + url);
           });
    }

    public void ShowWebView()
    {
        MassWebView.ShowWebView(() =>
           {
               Debug.Log("ShowWebView start");
           }, () =>
           {
               Debug.Log("ShowWebView end");
           });
    }
}
