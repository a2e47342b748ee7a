/*
 * Forwards each click of the Button on the same object as an OnClicked event that carries this
 * component, and it does so only while the component is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace LanlaLin
{
    // A spectator-screen button: a click on its UI Button raises OnClicked.
    [RequireComponent(typeof(Button))]
    public class SimpleClickableButton : MonoBehaviour
    {
        private Button button;

        public event Action<SimpleClickableButton> OnClicked;

        private void Awake()
        {
            button = GetComponent<Button>();
        }

        private void OnEnable()
        {
            // Awake has already cached the button by the first OnEnable, and OnDisable removes the
            // same listener, so one enable never leaves two listeners on the button.
            button.onClick.AddListener(Clicked);
        }

        private void OnDisable()
        {
            button.onClick.RemoveListener(Clicked);
        }

        private void Clicked()
        {
            if (OnClicked != null)
            {
                OnClicked(this);
            }
        }
    }
}
