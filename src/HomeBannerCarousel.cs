/*
 * Decides which banner pages are visible each time the object is enabled, and handles clicks on
 * them. The special package page shows only when the IAP manager's special package list contains
 * the configured bundle id and PSUtil.passesBasicSyncChecks accepts the last purchase timestamp
 * with the value 604800. The invite page is set active on every enable. Each click is logged
 * through Track.TrackCounter and then opens the store screen or shares the link stored in
 * PlayerPrefs.
 */
using UnityEngine;

public class HomeBannerCarousel : MonoBehaviour
{ 
    [Space]
    [Header("GAMEOJECT REFERENCES")] 
    [SerializeField] private GameObject iapSpecialPackagePage;
    
    [SerializeField] private GameObject inviteFriendsPage;

    void OnEnable ()
    {
        Init();
    }
    
    private void Init()
    {
        CheckAnShowIapSpecialPackagePage();
        
        CheckAndShowInviteFriendsPage();
    }

    private void CheckAnShowIapSpecialPackagePage()
    {
        bool shouldShowThePackage = false;
            
        // Null and length are checked first so that Contains is never called on a null or empty
        // array.
        bool isPackagesAvaliable =
            IAPManager.SpecialIapPackage != null && IAPManager.SpecialIapPackage.Length > 0 &&
            IAPManager.SpecialIapPackage.Contains(WordOnAssetLoader.instance.IAPManagerInfoScriptableObject.specialIapPackageBundleId);
        
        if (isPackagesAvaliable)
        {
            
            bool isPassedSyncChecks = PSUtil.passesBasicSyncChecks(Game.GameInstance.LastIapPurchaseTs, 604800L);
            
            if (isPassedSyncChecks)
            {
                shouldShowThePackage = true;
            }
        }
        else
        {
            shouldShowThePackage = false;
        }
        
        iapSpecialPackagePage.SetActive(shouldShowThePackage);
    }

    private void CheckAndShowInviteFriendsPage()
    {
        inviteFriendsPage.SetActive(true);
    }
    
    public void IapSpecialPackageClicked()
    {
        Track.TrackCounter("main", "footer", "game", "starter_pack", "", "", "", "", "");
        PSScreenManager.ShowScreen<StoreScreen>(true);
    }

    public void InvitePageClicked()
    {
        Track.TrackCounter("main", "footer", "game", "invite", "", "", "", "", "");
        Debug.LogError("Invite Page Clicked" );
        Util.ShareTo(PlayerPrefs.GetString("CHALLENGE_DYNAMIC_LINK"), "Can you beat me in a game of Word Bingo?\nDownload now for free! ","","");
    }
}
