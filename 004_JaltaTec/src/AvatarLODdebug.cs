/*
 * Each frame compares the number of children under LocalAvatar's transform with LODcount. When
 * they differ, it visits every child whose name contains "LOD" and reads whether that child's
 * GameObject is active.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

public class AvatarLODdebug : MonoBehaviour
{
  
  

    public bool foundLODs;
    public theVLocalAvatar LocalAvatar;
    public int LODcount;
  

    // Update is called once per frame
    void Update()
    {

        int childCount = this.LocalAvatar.transform.childCount;
     
        if (childCount != LODcount)
        {
            for(int i = 0; i < childCount; i++)
            {
                if (LocalAvatar.transform.GetChild(i).name.Contains("LOD"))
                {
                  bool activeStatus =   LocalAvatar.transform.GetChild(i).gameObject.activeSelf;
                }
              
            }

        }
       
       
       
        
       
    }
}
