using UnityEngine;

//Marks the centre of a character's head
public class HeadNode : MonoBehaviour
{   
        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }
}
