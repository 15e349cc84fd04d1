/*
 * When a level loads and auto-load is enabled, instantiates that level's scene prefab. It then
 * moves the prefab's children to the hierarchy root and brackets this with DMGameInterface
 * before-load and end-load calls. A missing prefab is logged and reported to the end-load call as
 * false.
 */
using System.Collections.Generic;
using UnityEngine;
using ZaldaDor.Framework.Level;
using ZaldaDor.Framework;

public class UILevelProxy : MonoBehaviour
{
    void OnLevelWasLoaded(int level)
    {
        if (!CLevelManager.GetInstance().EnableAutoLoad)
            return;

        string loadedLevelName = CLevelManager.GetInstance().loadedLevelName;
        DMGameInterface.OnLevelLoadBefore(loadedLevelName);
        GameObject objLoadedScene = DMMiscInterface.Instantiate(
            DMMiscInterface.GetPagePrefabName(loadedLevelName, "scene")) as GameObject;
        // This flag becomes the success value passed to OnLevelLoadEnd.
        bool bLoadScene = true;
        if (null == objLoadedScene)
        {
            bLoadScene = false;
            Debug.Log("Level Failed: " + level.ToString() + ";" + loadedLevelName);
        }

        // 移动出来摧毁...Level默认会摧毁...
        List<Transform> listTrans = new List<Transform>();
        // Children are collected first because unparenting them while iterating would shift the
        // GetChild indices.
        if (null != objLoadedScene)
        {
            for (int i = 0; i < objLoadedScene.transform.childCount; i++)
            {
                listTrans.Add(objLoadedScene.transform.GetChild(i));
            }
        }
        for (int i = 0; i < listTrans.Count; i++)
        {
            listTrans[i].parent = null;
        }

        DMGameInterface.OnLevelLoadEnd(loadedLevelName, bLoadScene);
    }
}
