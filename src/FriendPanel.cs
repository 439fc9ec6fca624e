/*
 * Friend card that fills its name and picture from a player's stored profile and starts a friend
 * game when Play is pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using WELREREN;

public class FriendPanel : MonoBehaviour
{
    [SerializeField] private WELRERENText name;
    [SerializeField] private WELRERENText status;
    [SerializeField] private ProfileImage playerImage;

    private ProfileData _profileData;
    private string refId;
    public void Init(Library.PlayerInfo info)
    {
        // The stored profile is used when one is found. Otherwise only the name and refId come
        // from the PlayerInfo, the picture is not set up, and _profileData stays null.
        _profileData = ProfileManager.profileManager.GetProfile(info.refId, false);
        if (_profileData != null)
        {
            name.text = _profileData.Name;
            refId = _profileData.RefId;
            playerImage.Setup(_profileData,false);
        }
        else
        {
            name.text = info.Name;
            refId = info.RefId;
        }
    }
    public void PlayClicked()
    {
        if(MultiplayerGameDataManager.instance != null)
        {
            string action = "fb_friend";
            string type = "friends";
            // The refId saved in Init decides the friend type sent with the game request.
            string friendType = FriendsDataManager.FriendsDataManagerInstance.TypeOfFriend(refId);
            MultiPlayerGame.CreateNewGame(_profileData, MultiPlayerGame.GameType.REAL, true, action, type, friendType);
        }
    }
}
