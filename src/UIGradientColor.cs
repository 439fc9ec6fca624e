using UnityEngine;

/// <summary>
/// The two colours of a vertical gradient, set in the inspector.
/// </summary>
[System.Serializable]
public struct UIGradientColor
{
    public Color colorTop;
    public Color colorBottom;
}
