/*
 * Abstract base for special single requirements; it adds no members.
 */
using UnityEngine;

public abstract class SpecialRequirement : SingleRequirement
{
}
