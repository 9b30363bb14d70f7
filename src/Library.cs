/*
 * A location holding three lists of book item stacks, split by the tier ranges in their names; its
 * location hooks do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class Library : Location
{
    public List<ItemStack> LibraryBooksTier1To2;
    public List<ItemStack> LibraryBooksTier3To4;
    public List<ItemStack> LibraryBooksTier5To6;

    public override void CustomInit()
    {
    }

    public override void CustomOnPress()
    {
    }

    public override void OnNewGameSkip()
    {
    }
}
