using UnityEngine;

/// <summary>
/// Destroys its GameObject once deathtimer seconds have passed since it was enabled.
/// </summary>
public class destroyMe : MonoBehaviour
{
    private float timer = 0;
    public float deathtimer = 10;

    // Use this for initialization
    void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
        timer += Time.deltaTime;

        if(timer >= deathtimer)
        {
            Destroy(this.gameObject);
        }
	}
}
