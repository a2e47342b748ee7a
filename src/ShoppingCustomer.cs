/*
 * Serializable customer and card records; the card derives display strings by splitting its number
 * on dashes.
 */
using UnityEngine;

[System.Serializable]
public class ShoppingCustomer
{
    #region Fields

    public string CustomerID;
    public CreditCardInfo CreditCard;
    public Transform Mailbox;

    #endregion
}

[System.Serializable]
public class CreditCardInfo
{
    #region Fields

    public string HolderName;
    public string Number;

    #endregion

    #region Properties

    /// <summary>
    /// Every dash group but the last becomes "****-", so "1111-2222-3333-4444" yields
    /// "****-****-****-4444". A number without dashes comes back unchanged.
    /// </summary>
    public string MaskedNumber
    {
        get
        {
            string[] numParts = Number.Split('-');
            string masked = string.Empty;
            for (int i = 0; i < numParts.Length; ++i)
            {
                if (i < numParts.Length - 1)
                {
                    masked += "****-";
                }
                else
                {
                    masked += numParts[i];
                }
            }
            return masked;
        }
    }

    public string LastFourDigits
    {
        get
        {
            // Returns the last dash group, whatever its length.
            string[] numParts = Number.Split('-');
            return numParts[numParts.Length - 1];
        }
    }

    #endregion
}
