using UnityEngine;
using UnityEngine.UI; 
using TMPro;

public class VersionNumberLabel : MonoBehaviour {
    Text m_label;
	// Use this for initialization
	void Start () {
        m_label = GetComponent<Text>();
        // Prefixes the app version with "v". For example, "1.2" becomes "v1.2".
        m_label.text = "v" + Application.version;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
