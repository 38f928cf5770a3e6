/*
 * Asset of debug login values: host, uuid, an option string with its enable flag, several on/off
 * switches and a prefab name.
 */
using UnityEngine;

public class DebugLoginInfo : ScriptableObject
{
	public string host;

	public string uuid;

	public bool is_enable_use_usolo_option_param;

	public string usolo_option_param;

	public bool is_disable_auto_friends;

	public bool is_disable_auto_enemies;

	public bool is_force_disable_load_bundle_scene;

	public string boss_prefab_name;

    public bool is_uncompress_assetbundle_build;
}
