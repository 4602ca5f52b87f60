/*
 * Shows a card back by setting its artwork and title, switching the image to sliced drawing when
 * the sprite has a left border, and then marking it initialized. The color overload tints the
 * artwork first and then runs the same setup.
 */
using System;
using MIMELIO.Core;
using UnityEngine;
using UnityEngine.UI;

namespace MIMELIO.View
{
    public class CardBackView : CardView
    {
        public bool Initialized { get; private set; }

        public void Initialize(Sprite art, string title)
        {
            _artwork.sprite = art;
            if (art.border.x > 0.0f)
            {
                _artwork.type = Image.Type.Sliced;
            }
            _titleText.text = title;
            Initialized = true;
        }

        public void Initialize(Sprite art, string title, Color color)
        {
            _artwork.color = color;
            Initialize(art, title);
        }
    }
}
