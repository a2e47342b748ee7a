/*
 * Fills one shopping cart row with a product's photo and full name and shows its quantity prefixed
 * with X, so a quantity of 3 reads X3; the remove button is exposed for callers.
 */
using UnityEngine;
using UnityEngine.UI;
using LanlaLin.Computer;

public class ShoppingCartItemBox : MonoBehaviour
{
    [SerializeField] private Image _photo;
    [SerializeField] private Text _nameText;
    [SerializeField] private Text _quantityText;
    [SerializeField] private ComputerClickable _removeButton;

    public ComputerClickable RemoveButton { get { return _removeButton; } }

    public void SetProductInfo(ShoppingProduct product)
    {
        _photo.sprite = product.Photo;
        _nameText.text = product.FullName;
    }

    public void SetQuantity(int quantity)
    {
        _quantityText.text = "X" + quantity;
    }
}
