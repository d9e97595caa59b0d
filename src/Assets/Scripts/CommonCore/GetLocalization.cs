/*
 * At Start, fills a Text or SuperTextMesh on the same object with a localized string, after
 * forcing the language to English. Each static setter looks up the key through GetString and
 * writes the result into its component. GetString strips whitespace from the key before calling
 * ScriptLocalization. When the lookup comes back empty, it returns an error marker instead.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class GetLocalization : MonoBehaviour {

    public string m_stringTableID;

	// Use this for initialization
	void Start () {

        // This is set before any lookup, so every string below resolves against the English
        // language.
        LocalizationManager.CurrentLanguage = "English";

        Text textComponent = GetComponent<Text>();
        if(textComponent != null)
        {
            SetTextLocalization( textComponent, m_stringTableID );
        }
        SuperTextMesh superTextMeshComponent = GetComponent<SuperTextMesh>();
        if(superTextMeshComponent != null)
        {
        SetTextLocalization( superTextMeshComponent, m_stringTableID );
        }
	}

    public static void SetTextLocalization( Text textComponent, string stringTableID )
    {
        string localizedString = GetString( stringTableID );

        if ( localizedString == null || localizedString == string.Empty)
        {
            Debug.LogError("ERROR: STRING NOT FOUND IN STRINGTABLE!");
            textComponent.text = "ERROR: STRING NOT FOUND";
            return;
        }
        textComponent.text = localizedString;
    }

    public static void SetTextLocalization( SuperTextMesh textComponent, string stringTableID )
    {
        string localizedString = GetString( stringTableID );

        if ( localizedString == null || localizedString == string.Empty)
        {
            Debug.LogError("ERROR: STRING NOT FOUND IN STRINGTABLE!");
            textComponent.text = "ERROR: STRING NOT FOUND";
            return;
        }
        textComponent.text = localizedString;
    }

    public static string    GetString( string inputKey )
    {
        // Newlines, carriage returns, spaces and tabs are removed, so an input such as "MY KEY\n"
        // is looked up as "MYKEY".
        string stringTableID = inputKey.Replace("\n", string.Empty).Replace("\r", string.Empty).Replace(" ", string.Empty).Replace("\t", string.Empty);
        string localizedString = ScriptLocalization.Get( stringTableID );

        if ( localizedString == null || localizedString == string.Empty)
        {
            Debug.LogError("ERROR: Translation string not found for input key " + inputKey );
            // Callers get this marker instead of null or empty, so the result always holds some
            // text.
            return "ERROR!";
        }
        return localizedString;
    }
}
