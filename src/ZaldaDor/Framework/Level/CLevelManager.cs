/*
 * Lazily created singleton that records the logical level name and maps it to a scene to load.
 * Names are lower-cased. "start" and "loading" load scenes of the same name, and any other name
 * alternates between stage1 and stage0, so two loads in a row never reuse the same stage scene.
 * EnableAutoLoad ends up false only after loading "start". loadedLevel hands each new name the
 * next number on its first query.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace ZaldaDor.Framework.Level
{
    public class CLevelManager
    {
        private string m_levelName;
        private int m_realLevelIndex;
        private int m_levelCounter;
        private bool m_bEnableAutoLoad;
        private Dictionary<string, int> m_arrayLevel;
        /// <summary>
        /// "start" is registered as level 0, so counted levels begin at 1.
        /// </summary>
        private CLevelManager()
        {
            m_levelName = "start";
            m_bEnableAutoLoad = false;
            m_realLevelIndex = 0;
            m_levelCounter = 0;
            m_arrayLevel = new Dictionary<string, int>();
            m_arrayLevel.Add("start", 0);
        }
        private static CLevelManager s_Instance;
        public static CLevelManager GetInstance()
        {
            if (null != s_Instance)
            {
                return s_Instance;
            }

            s_Instance = new CLevelManager();
            return s_Instance;
        }

        public void LoadLevel(string levelName)
        {
            // The stored name is lower-cased, so IsLevel matches only lower-case arguments.
            m_levelName = levelName.ToLower();
            Application.LoadLevel(ToRealLevelName(m_levelName));
        }

        public AsyncOperation LoadLevelAsync(string levelName)
        {
            m_levelName = levelName.ToLower();
            return Application.LoadLevelAsync(ToRealLevelName(m_levelName));
        }

        public bool IsLevel(string levelName)
        {
            if (loadedLevelName.CompareTo(levelName) == 0)
            {
                return true;
            }
            return false;
        }

        // properties
        public int loadedLevel
        {
            get 
            {
                // An unknown name gets the next counter value; querying "battle" then "loading"
                // gives 1 and 2, and "battle" again gives 1.
                int value = 0;
                if (m_arrayLevel.TryGetValue(m_levelName, out value))
                {
                    return value;
                }
                m_levelCounter++;
                m_arrayLevel.Add(m_levelName, m_levelCounter);
                return m_levelCounter; 
            }
        }

        public string loadedLevelName
        {
            get { return m_levelName; }
        }

        public bool EnableAutoLoad
        {
            get { return m_bEnableAutoLoad; }
            set { m_bEnableAutoLoad = value; }
        }
        
        // operations
        private string ToRealLevelName(string levelName)
        {
            if (levelName.CompareTo("start") == 0)
            {
                EnableAutoLoad = false;
                return levelName;
            }

            EnableAutoLoad = true;
            if (levelName.CompareTo("loading") == 0)
            {
                return levelName;
            }
            // Flips between 1 and 0. The first stage load gives "stage1", the next "stage0", and
            // so on.
            m_realLevelIndex = (0 == m_realLevelIndex) ? 1 : 0;
            return string.Format("stage{0:D}", m_realLevelIndex);
        }
    }   
}
