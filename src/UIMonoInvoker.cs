/*
 * Keeps a list of entries, each naming a script, a target GameObject and saved values for that
 * script's public fields, and applies them once when the object wakes. InvokMonoScripts first
 * passes each target's transform and script name to DMMiscInterface.InvokMonoScript. It then finds
 * the script on each target by name and writes the saved values into its fields through
 * reflection. MonoStoredParamData.Save captures one field's value under a numeric type tag, and
 * Load writes it back only if both the name and the tagged type match. GetParamVal reads saved
 * values by script and field name without touching any component.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

public class UIMonoInvoker : MonoBehaviour 
{
    /// <summary>
    /// One entry: the script name, the object it is looked up on, and its saved field values. A
    /// null m_paramList means the script is invoked but none of its fields are written.
    /// </summary>
    [System.Serializable]
    public class MonoInvokData
    {
        public string			m_monoScriptName;
        public GameObject	    m_monoTarget;
        public List<MonoStoredParamData> m_paramList;

        public MonoInvokData()
        {
            m_monoTarget	= null;
            m_monoScriptName	= string.Empty;
            m_paramList	= null;
        }
    };

    /// <summary>
    /// Both Awake and Start call InvokMonoScripts, so this flag makes only the first call do any
    /// work for this instance.
    /// </summary>
    private bool m_bInvoked = false;

    /// <summary>
    /// Serialized but hidden in the inspector. invokDataList and GetInvokDataList hand out this
    /// same list reference, so changes through either edit the stored data directly.
    /// </summary>
    [SerializeField][HideInInspector]
    private List<MonoInvokData>     dataList = new List<MonoInvokData>();
    public List<MonoInvokData>      invokDataList 
    { 
        get { return dataList; } 
        set { dataList = value; } 
    }

    public List<MonoInvokData> GetInvokDataList()
    {
        return dataList;
    }

    //Get Param Value.
    public object GetParamVal(string scriptName, string paramName)
    {
        //Arg Check.
        if ( string.IsNullOrEmpty(scriptName) || 
             string.IsNullOrEmpty(paramName) )
        {
            // A null result cannot be told apart from a stored null string or GameObject, or from
            // a name that was not found.
            return null;
        }
        
        //List is Empty.
        if (null == dataList || 0 == dataList.Count)
        {
            return null;
        }

        //Search Script.
        for (int i = 0; i < dataList.Count; i++)
        {
            MonoInvokData data = dataList[i];
            // Only the first entry whose script name compares equal is searched. The break below
            // ends the search even if that entry lacks the parameter.
            if (0 == scriptName.CompareTo(data.m_monoScriptName))
            {
                List<MonoStoredParamData> paramList = data.m_paramList;
                if (null != paramList)
                {
                    //Search Script Param.
                    for (int j = 0; j < paramList.Count; j++)
                    {
                        MonoStoredParamData paramData = paramList[j];
                        if (0 == paramName.CompareTo(paramData.m_paramName))
                        {
                            // Tags 1 to 5 are int, float, Vector3, string and bool, returned
                            // boxed. Every other tag, including 100, 101 and the unsaved -1,
                            // returns m_paramValGO, so a saved Component field yields its
                            // GameObject rather than the component.
                            if (1 == paramData.m_typeIndex)
                            {
                                return paramData.m_paramValInt;
                            }
                            else if (2 == paramData.m_typeIndex)
                            {
                                return paramData.m_paramValFloat;
                            }
                            else if (3 == paramData.m_typeIndex)
                            {
                                return paramData.m_paramValV3;
                            }
                            else if (4 == paramData.m_typeIndex )
                            {
                                return paramData.m_paramValString;
                            }
                            else if (5 == paramData.m_typeIndex )
                            {
                                return paramData.m_paramValBoolean;
                            }
                            else 
                            {
                                return paramData.m_paramValGO;
                            }
                        }
                    }
                }
                break;
            }
        }
        return null;
    }

    [System.Serializable]
    public class MonoStoredParamData
    {
        //Data Common.
        public int m_typeIndex;
        public string   m_paramName;
        /// <summary>
        /// Holds the short type Name without its namespace. For Component fields, Load compares
        /// this against the target field's type and passes it to GetComponent.
        /// </summary>
        public string   m_typeName;

        //Data Specific.
        // Int.
        public int m_paramValInt;

        // Float.
        public float  m_paramValFloat;

        // Vector3.
        public Vector3 m_paramValV3;

        // String.
        public string m_paramValString;

        //Bool.
        public bool m_paramValBoolean;

        //GameObject.
        public GameObject m_paramValGO;

        public MonoStoredParamData()
        {
            // -1 marks an entry that Save never tagged. Load sends it to the default branch, which
            // logs an error.
            m_typeIndex     = -1;
            m_typeName      = null;
            m_paramName     = null;
        }

        //Save.
        public bool Save(Component target, FieldInfo field)
        {
            // Name and type name are written before the type check, so they are overwritten even
            // when Save returns false. m_typeIndex and the values keep their old contents.
            m_paramName = field.Name;
            m_typeName = field.FieldType.Name;

            Type typeReal = field.FieldType;
            if (typeof(int) == typeReal)
            {
                m_typeIndex = 1;
                m_paramValInt = (int)field.GetValue(target);
                return true;
            }
            else if (typeof(float) == typeReal)
            {
                m_typeIndex = 2;
                m_paramValFloat = (float)field.GetValue(target);
                return true;
            }
            else if (typeof(Vector3) == typeReal)
            {
                m_typeIndex = 3;
                m_paramValV3 = (Vector3)field.GetValue(target);
                return true;
            }
            else if (typeof(string) == typeReal)
            {
                m_typeIndex = 4;
                m_paramValString = (string)field.GetValue(target);
                return true;
            }
            else if (typeof(bool) == typeReal)
            {
                m_typeIndex = 5;
                m_paramValBoolean = (bool)field.GetValue(target);
                return true;
            }
            else if (typeof(GameObject) == typeReal)
            {
                // GameObject does not derive from Component, so it gets its own tag, separate from
                // the Component case below.
                m_typeIndex = 100;
                m_paramValGO = (GameObject)field.GetValue(target);
                return true;
            }
            else if (typeReal.IsSubclassOf(typeof(Component)))
            {
                // Only the owning GameObject is kept for a Component field. Load finds the
                // component again by type name, so a null component is saved as a null GameObject.
                m_typeIndex = 101;
                Component component = (Component)field.GetValue(target);
                m_paramValGO = ((null != component) ? component.gameObject : null);
                return true;
            }
            // For unsupported types, such as arrays or other classes, the entry stays untagged or
            // keeps its earlier tag.
            return false;
        }

        //Load Data.
        public bool Load(MonoBehaviour target, FieldInfo fieldQuote)
        {
            // A name mismatch returns false, so OnInokParams goes on to try the next saved entry
            // for this field.
            if (!m_paramName.Equals(fieldQuote.Name))
            {
                return false;
            }

            Type typeReal = fieldQuote.FieldType;
            switch(m_typeIndex)
            {
            case 101:
                {
                    // The field's short type name must equal the saved one. The value assigned is
                    // whatever GetComponent finds under that name on the stored GameObject, which
                    // can be null.
                    if (m_typeName.Equals(fieldQuote.FieldType.Name))
                    {
                        fieldQuote.SetValue(target, (null != m_paramValGO ? m_paramValGO.GetComponent(m_typeName) : null));
                        return true;
                    }
                }
                break;
            case 100:
                {
                    if (typeof(GameObject) == typeReal)
                    {
                        fieldQuote.SetValue(target, m_paramValGO);
                        return true;
                    }
                }
                break;
            case 1:
                {
                    if (typeof(int) == typeReal)
                    {
                        fieldQuote.SetValue(target, m_paramValInt);
                        return true;
                    }
                }
                break;

            case 2:
                {
                    if (typeof(float) == typeReal)
                    {
                        fieldQuote.SetValue(target, m_paramValFloat);
                        return true;
                    }
                }
                break;

            case 3:
                {
                    if (typeof(Vector3) == typeReal)
                    {
                        fieldQuote.SetValue(target, m_paramValV3);
                        return true;
                    }
                }
                break;

            case 4:
                {
                    if (typeof(string) == typeReal)
                    {
                        fieldQuote.SetValue(target, m_paramValString);
                        return true;
                    }
                }
                break;
            case 5:
                {
                    if (typeof(bool) == typeReal)
                    {
                        fieldQuote.SetValue(target, m_paramValBoolean);
                        return true;
                    }
                }
                break;
            default:
                {
                    // An unknown tag is logged and treated like a mismatch, so the caller simply
                    // moves on to the next entry.
                    DMGameInterface.Log("[Error]: Unknow Index Type : " + m_typeIndex.ToString());
                    return false;
                }
            }
            // Reached when the tag is known but the field's current type differs from the saved
            // one. The field is left unchanged.
            return false;
        }

        //Check Param.
        public static bool Check(Type typeReal)
        {
            // Accepts the same set of types that Save records, so it can be used to filter fields
            // before saving them.
            if ( typeof(int) == typeReal ||
                 typeof(float) == typeReal ||
                 typeof(Vector3) == typeReal ||
                 typeof(string) == typeReal ||
                 typeof(bool) == typeReal ||
                 typeof(GameObject) == typeReal ||
                 typeReal.IsSubclassOf(typeof(Component)))
            {
                return true;
            }
            return false;
            
        }
    };

    /// <summary>
    /// DeclaredOnly limits this to public instance fields declared on the script's own class, not
    /// inherited ones. For each field, the first entry whose Load succeeds wins. For example, with
    /// entries [hp:int, speed:float], field speed fails on hp by name and is then set from the
    /// second entry. Entries that match no field are ignored.
    /// </summary>
    public static void OnInokParams(MonoBehaviour target, List<MonoStoredParamData> paramList)
    {
        Type typeScript = target.GetType();
        FieldInfo[] fields = typeScript.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        if (null != fields && 0 < fields.Length)
        {
            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo fieldQuote = fields[i];
                for (int j = 0;  j < paramList.Count; j++)
                {
                    MonoStoredParamData data = paramList[j];
                    if (data.Load(target, fieldQuote))
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Running here means the values are in place before Start on most other components.
    /// </summary>
    void Awake()
    {
        InvokMonoScripts();
    }

	void Start () 
    {
        InvokMonoScripts();
	}

    public void InvokMonoScripts()
    {
        // Every InvokMonoScript call finishes for all entries before any field is written. The
        // second pass then looks each script up by name after the first pass is complete.
        if (!m_bInvoked)
        {
            m_bInvoked = true;
            for (int i = 0; i < dataList.Count; i++ )
            {
                MonoInvokData monoDataQuote = dataList[i];
                if (null != monoDataQuote && null != monoDataQuote.m_monoTarget)
                {
                    DMMiscInterface.InvokMonoScript(monoDataQuote.m_monoTarget.transform, monoDataQuote.m_monoScriptName);
                }
            }
            for (int i = 0; i < dataList.Count; i++)
            {
                MonoInvokData monoDataQuote = dataList[i];
                if (null != monoDataQuote && null != monoDataQuote.m_monoTarget && null != monoDataQuote.m_paramList)
                {
                    // If the target has no component with this name, or it is not a MonoBehaviour,
                    // an error is logged and that entry's values are skipped.
                    MonoBehaviour _mono = monoDataQuote.m_monoTarget.transform.GetComponent(monoDataQuote.m_monoScriptName) as MonoBehaviour;
                    if (null != _mono)
                    {
                        OnInokParams(_mono, monoDataQuote.m_paramList);
                    }
                    else
                    {
                        DMGameInterface.Log("[Error] Invok Params:" + monoDataQuote.m_monoScriptName);
                    }
                }
            }
        }
    }
}
