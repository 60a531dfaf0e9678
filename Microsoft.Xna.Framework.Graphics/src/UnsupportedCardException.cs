using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Message carries the glData text; CardName is a public field set only by this constructor and
    /// can be null.
    /// </summary>
    public class UnsupportedCardException : Exception
    {
        /// <summary>
        /// The cards name
        /// </summary>
        public string CardName;
        /// <summary>
        /// Exception that is thrown where the content from the card is not compatible
        /// </summary>
        /// <param name="glData">The glData version</param>
        /// <param name="cardName">The cards name</param>
        public UnsupportedCardException(string glData, string cardName) : base(glData)
        {
            // Kept apart from Message so handlers can report the card without parsing the message
            // text.
            this.CardName = cardName;
        }

    }
}
