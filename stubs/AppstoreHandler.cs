// Stand-in for the third-party AppstoreHandler plug-in (not its code): only openAppInStore, which
// GPCManager calls off Android. The real plug-in shows the iOS store sheet for the app; here the
// store page of that id goes to Application.OpenURL, which prints it. Left out: the native sheet,
// its callbacks and every other member.
using UnityEngine;

public class AppstoreHandler : MonoBehaviour
{
    public void openAppInStore(string storeId)
    {
        Application.OpenURL("itms-apps://itunes.apple.com/app/id" + storeId);
    }
}
