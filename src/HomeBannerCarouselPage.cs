/*
 * Exposes, read-only, the carousel type set in the Inspector, which HomBannerCarouselScrollElement
 * matches panels against.
 */
using UnityEngine;

public class HomeBannerCarouselPage : MonoBehaviour
{
    [Space]
    [Header("PANEL TYPE")] 
    [SerializeField] private HomeBannerCarouselType bannerCarouselType;
    
    public HomeBannerCarouselType BannerCarouselType { get { return bannerCarouselType; }} 
}
