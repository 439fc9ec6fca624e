/*
 * Within one carousel item, shows only the child panel whose HomeBannerCarouselPage type equals
 * the type passed to Init and hides every other listed panel, so each listed panel needs that
 * component.
 */
using UnityEngine;

public class HomBannerCarouselScrollElement : MonoBehaviour
{
    [Space]
    [Header("GAMEOBJECT REFERENCES")] 
    [SerializeField] GameObject[] panel;
    
    public void Init (HomeBannerCarouselType bannerCarouselType)
    {
        for (int i = 0; i < panel.Length; ++i)
        {
            GameObject panelGameObject = panel[i];
            
            HomeBannerCarouselType panelType =  panelGameObject.GetComponent<HomeBannerCarouselPage>().BannerCarouselType;
            bool isMatchingPanel = (panelType == bannerCarouselType);
            panelGameObject.SetActive(isMatchingPanel);
        }
    }

    void OnDisable()
    {
        Debug.LogError("Disabling the scroll element panel");
    }
}
