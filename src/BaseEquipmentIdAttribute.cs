/*
 * An empty PropertyAttribute that marks fields and carries no data of its own.
 */
using UnityEngine;

public class BaseEquipmentIdAttribute : PropertyAttribute
{
}
