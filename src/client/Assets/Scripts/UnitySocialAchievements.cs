/*
 * Declares an empty MonoBehaviour whose Start and Update do nothing, plus two serializable data
 * holders: a square and a circle portrait sprite, and a set holding an array of such pairs.
 */
using System;
using UnityEngine;

namespace MIMELIO.Core
{
    public class UnitySocialAchievements : MonoBehaviour {

        // -------------------------------------------------------------------------
        #region Unity lifecycle

        // Use this for initialization
        void Start () {
        }
	
        // Update is called once per frame
        void Update () {
	
        }

        #endregion
    }
    #region Gifting and Loot VariantPortrait Setup
    [Serializable]
    public class VariantPortrait
    {
        public Sprite SquarePortrait;
        public Sprite CirclePortrait;
    }

    [Serializable]
    public class VariantPortraitSet
    {
        public VariantPortrait[] VariantPortraits;
    }
    #endregion
}
