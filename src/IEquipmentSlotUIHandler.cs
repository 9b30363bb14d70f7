using UnityEngine;

/// <summary>
/// Window that owns EquipmentSlotUIs and ItemUIs: equips and unequips the dropped items and keeps
/// track of the item being dragged.
/// </summary>
public interface IEquipmentSlotUIHandler
{
    bool EnoughSpaceForUnequip();
    void EquipArmor(BaseArmor baseArmor, ItemStack itemStack);
    void EquipWeapon(BaseWeapon baseWeapon, ItemStack itemStack);
    void EquipAccessoirA(BaseAccessoir accessoir, ItemStack itemStack);
    void EquipAccessoirB(BaseAccessoir accessoir, ItemStack itemStack);
    void EquipItemA(Consumable consumable, ItemStack itemStack);
    void EquipItemB(Consumable consumable, ItemStack itemStack);
    void UnEquipArmor();
    void UnEquipWeapon();
    void UnEquipAccessoirA();
    void UnEquipAccessoirB();
    void UnEquipItemA();
    void UnEquipItemB();
    GameObject GetCurrentlyDraggedItem();
    bool IsCurrentlyDragging();
    void OnDragItem(GameObject gameObject, ItemStack itemStack);
    void OnEndDrag();
    void OnControllerSelect(EquipmentSlotUI equipmentSlotUI);
    void OnControllerSouthButton(EquipmentSlotUI equipmentSlotUI);
}
