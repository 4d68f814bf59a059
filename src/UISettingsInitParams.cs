/*
 * Empty parameter class: it declares no fields, properties or methods.
 */
using UnityEngine;

public class UISettingsInitParams
{

}
