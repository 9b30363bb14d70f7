/*
 * Asset holding the list of all faces, with no lookup logic.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New FaceDatabase", menuName = "Databases/FacesDB")]
public class FaceDatabase : ScriptableObject
{
    public List<Face> AllFaces;
}
