/*
 * Serializable play state for one character: hand, discards, draw pile, chosen variants and stunt
 * and talent flags. FillDrawPile builds the draw pile from the static character deck. It adds
 * every base card first, then applies each selected variant set. For each card in a set, it
 * removes the first draw-pile card with the replaced id and appends the variant card.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Serialization;

namespace MIMELIO.Data {
    [Serializable]
    public class Character {
        public CharacterId Id;
        public bool StuntUsed;
        public List<PlayerCardId> Hand = new List<PlayerCardId>();
        public List<PlayerCardId> Discards = new List<PlayerCardId>();
        public List<PlayerCardId> DrawPile = new List<PlayerCardId>();
        public List<int> SelectedVariants = new List<int>();
        public bool TalentReady = true;

        public Character(CharacterId id) {
            this.Id = id;
        }

        /// <summary>
        /// Appends to DrawPile without clearing it, so a second call adds every card again.
        /// </summary>
        public void FillDrawPile() {
            int cardsInDeck = StaticData.CharacterDecks[(int)this.Id].Cards.Length;
            for(int idx = 0; idx < cardsInDeck; ++idx) {
                // Cards with a VariantId are left out here; they enter only through a selected
                // variant set.
                if(StaticData.CharacterDecks[(int)this.Id].Cards[idx].VariantId == -1) {
                    this.DrawPile.Add(new PlayerCardId(this.Id, idx));
                }
            }

            // Now add the selected variants
            for(int vIdx = 0; vIdx < this.SelectedVariants.Count; ++vIdx) {
                int variantIdx = this.SelectedVariants[vIdx];
                CharacterDeck charDeck = StaticData.CharacterDecks[(int)this.Id];
                // Out-of-range variant indices are skipped without a log entry.
                if(variantIdx >= 0 && variantIdx < charDeck.Variants.Length) {
                    Debug.LogFormat("Adding variant {0} for {1}", variantIdx, this.Id);
                    VariantActionCardSet avSet = charDeck.Variants[variantIdx];
                    for(int cIdx = 0; cIdx < avSet.Cards.Length; ++cIdx) {
                        // In the DrawPile, look for the card referenced that needs to be removed
                        // Since we might end up removing more than 1, build a queue of cardIds that need to be removed
                        Queue<int> cardsToRemove = new Queue<int>();
                        // The break stops at the first match, so the queue holds at most one id
                        // per variant card.
                        for(int insIdx = 0; insIdx < this.DrawPile.Count; ++insIdx) {
                            if(this.DrawPile[insIdx].CardId == avSet.Cards[cIdx].ReplacesCard) {
                                Debug.LogFormat("Removing card {0} for variant {1}", this.DrawPile[insIdx].CardId, avSet.Cards[cIdx].CardId);
                                cardsToRemove.Enqueue(this.DrawPile[insIdx].CardId);
                                break;
                            }
                        }

                        // Now remove all those cards
                        while(cardsToRemove.Count > 0) {
                            int cardIdToRemove = cardsToRemove.Dequeue();
                            for(int insIdx = 0; insIdx < this.DrawPile.Count; ++insIdx) {
                                if(this.DrawPile[insIdx].CardId == cardIdToRemove) {
                                    this.DrawPile.RemoveAt(insIdx);
                                    break;
                                }
                            }
                        }

                        // Add the newly created variant card
                        Debug.LogFormat("Adding variant card {0}", avSet.Cards[cIdx].CardId);
                        // Example: a base pile of cards 0 to 9 with a variant replacing 4 by 12
                        // ends with 4 gone and 12 appended last.
                        this.DrawPile.Add(new PlayerCardId(this.Id, avSet.Cards[cIdx].CardId));
                    }
                }
            }
        }
    }
}
