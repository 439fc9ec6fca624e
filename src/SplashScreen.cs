/*
 * Exposes the last awakened SplashScreen through the static instance; Start and the hardware back
 * button are overridden to do nothing.
 */
using System;
using DG.Tweening;
using WELREREN;
using UnityEngine;

using ObsaRioEngine;

public class SplashScreen : TweenedScreen
{
    public static SplashScreen instance;

    public void Awake()
    {
        instance = this;
    }

    protected override void Start()
    {
        
    }

    void OnEnable()
    {
    }

    public override void HardwareBackButtonPressed()
    {

    }

    void OnDestroy()
    {
    }
}
