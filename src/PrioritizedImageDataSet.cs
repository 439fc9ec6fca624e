/*
 * Registers each new instance as the shared static pImageDataSet and maps itself to content files
 * through PSGameUtil.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static PSConstants;

public class PrioritizedImageDataSet: ImageDataSet {

    public static PrioritizedImageDataSet pImageDataSet;
    Dictionary<string, string> imageDictionary = new Dictionary<string, string>();
    List<Dictionary<string, string>> imageDictionarySplit;

    public PrioritizedImageDataSet() {
        pImageDataSet = this;
        imageDictionary = new Dictionary<string, string>();
    }


    /// <summary>
    /// When no file names are given, a default list is built with BuildFileListPerScript from 20
    /// and the priorityImageDataSet key before mapping.
    /// </summary>
    public void RegisterComponent(List<string> fileNames, PSGameUtil.LoadContentActionType type, NetworkController controller) {
        if(fileNames == null || fileNames.Count <= 0) {
            fileNames = PSGameUtil.BuildFileListPerScript(20, "priorityImageDataSet");
        }
        PSGameUtil.MapComponentToContent(this, fileNames, type, controller, ActionController.NONE);
    }
}
