/*
 * On Android, asks a native Java utility class to open the photo gallery and passes the optional
 * screen name through; on iPhone it does nothing.
 */
using UnityEngine;

public class BridgeNative
{
		public static void ChoosePhotoFromGallery(string SCREEN = null)
		{
				string UtilityClass = "unityutilities.Util";

				if (Application.platform == RuntimePlatform.Android)
				{
						try
						{
								// Any JNI failure, such as the Java class not being found, is
								// caught and only logged.
								using (AndroidJavaClass _utility = new AndroidJavaClass(UtilityClass))
								{
										if (null!=_utility)
										{
												   _utility.CallStatic("OpenGaleryToChooseImage",SCREEN);
										}
								}
						}
						catch (System.Exception e)
						{
								Debug.Log(e);
						}
				}
				else if(Application.platform == RuntimePlatform.IPhonePlayer)
				{

				}
		}
}
