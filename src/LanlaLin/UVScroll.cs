using UnityEngine;

namespace LanlaLin
{
    // Scrolls the texture offset of this object's material while enabled: the offset moves at
    // scrollSpeed, and manualX/manualY are added on top, so with no speed they set it directly.
    public class UVScroll : MonoBehaviour
    {
        [SerializeField]
        private Vector2 scrollSpeed;

        [SerializeField]
        private string textureName = "_MainTex";

        public float manualX;
        public float manualY;

        private Material material;
        private Vector2 scrolled;

        private void Awake()
        {
            UpdateMaterial();
        }

        // Takes the renderer's current material again, after it was swapped.
        public void UpdateMaterial()
        {
            material = GetComponent<Renderer>().material;
        }

        private void Update()
        {
            scrolled += scrollSpeed * Time.deltaTime;
            scrolled.x = Mathf.Repeat(scrolled.x, 1f);
            scrolled.y = Mathf.Repeat(scrolled.y, 1f);
            material.SetTextureOffset(textureName, scrolled + new Vector2(manualX, manualY));
        }
    }
}
