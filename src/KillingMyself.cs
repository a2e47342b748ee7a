using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Holds no behaviour. Both Unity callbacks are empty, so attaching this has no effect.
/// </summary>
public class KillingMyself : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
