/*
 * Training target that picks a required bounce count of 0 to 2 at start, shows it as green, yellow
 * or red, and is destroyed with the bullet only when a bullet arrives after exactly that many
 * reflections.
 */
using UnityEngine;

public class TrainingTarget : MonoBehaviour
{
    private int minReflections;

    private Material mat;

    // Start is called before the first frame update
    void Start()
    {
        mat = GetComponent<Renderer>().material;

        // The upper bound of integer Random.Range is excluded, so only 0, 1 and 2 occur and each
        // has a color.
        minReflections = Random.Range(0, 3);

        switch (minReflections)
        {
            case 0:
                {
                    mat.color = Color.green;
                    break;
                }
            case 1:
                {
                    mat.color = Color.yellow;
                    break;
                }
            case 2:
                {
                    mat.color = Color.red;
                    break;
                }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.tag == "Bullet")
        {
            // Bullets with any other reflection count pass through and remain.
            if(other.gameObject.GetComponent<Bullet>().GetNumReflections() == minReflections)
            {
                Destroy(other.gameObject);
                Destroy(gameObject);
            }
        }
    }
}
