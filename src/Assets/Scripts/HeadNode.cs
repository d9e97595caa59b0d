using UnityEngine;

//Marks the centre of a character's head; Start and Update are empty as it is only referenced through other classes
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
