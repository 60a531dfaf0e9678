/*
 * Two exception types: one carries a card name beside its message, the other uses a version string
 * as its message.
 */
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class UnsupportedCardException : Exception
    {
        public string CardName;

        /// <summary>
        /// glData becomes the exception message.
        /// </summary>
        public UnsupportedCardException(string glData, string cardName) : base(glData)
        {
            CardName = cardName;
        }
    }

    public class UnsupportedRendererVersionException : Exception
    {
        public UnsupportedRendererVersionException(string versionString) : base(versionString)
        {
        }
    }
}
