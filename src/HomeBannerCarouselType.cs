/// <summary>
/// The pages of the home banner carousel, one carousel item per value in this order.
/// </summary>
public enum HomeBannerCarouselType
{
    IapSpecialPackage,
    InviteFriends,
}
