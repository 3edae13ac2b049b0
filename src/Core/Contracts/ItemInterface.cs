/*
 * Draws an item with optional extra luck, optionally excluding items already in a list.
 */
using System.Collections.Generic;

public interface ItemInterface
{
    Item getItem(float _fExtraLuck = 0);
    Item getItemWithoutRepeating(List<Item> _aoRepeated, float _fExtraLuck = 0);
}
