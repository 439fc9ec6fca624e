/*
 * Holds tile draw settings. Each asset holds combos of letter buckets, and each bucket pairs
 * letters with a maximum draw count. A static constructor runs once before the type is first used
 * and builds fixed static tables: letters for bucket ids 0 to 2, the maximum draws per bucket, and
 * combo id 0 mapped to those maximums. These static tables are separate from the serialized combos
 * on any asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class TileDrawScriptableObject : ScriptableObject
{
	[Serializable]
	public struct Bucket
	{
		public string[] letters;
		public int maxLetterToBeDrawn;
	}

	[Serializable]
	public struct Combo
	{
		public Bucket[] buckets;
	}

	const int MAX_COMBOS_COUNT 			= 1;
	const int MAX_BUCKET_COUNT 			= 3;

	const int COMBO_ID_0 				= 0;
	const int COMBO_ID_1 				= 1;

	const int BUCKET_ID_0 				= 0;
	const int BUCKET_ID_1 				= 1;
	const int BUCKET_ID_2				= 2;

	const int MAX_TILE_DRAW_BUCKET_ID_0_COMBO_1 = 3;
	const int MAX_TILE_DRAW_BUCKET_ID_1_COMBO_1 = 2;
	const int MAX_TILE_DRAW_BUCKET_ID_2_COMBO_1 = 2;

	static string[] GetBucket_ID_0_Letters()
	{
		return new string[]{"A", "E", "I", "O", "U"}; 				
	}

	static string[] GetBucket_ID_1_Letters()
	{
		return new string[]{"T", "N", "R", "S", "D", "L"}; 				
	}

	static string[] GetBucket_ID_2_Letters()
	{
		return new string[]{"G", "H", "B", "C", "F", "M", "P", "V", "W", "Y", "J", "K", "Q", "X", "Z"}; 				
	}

	static string[] GetBucket_ID_3_Letters()
	{
		return new string[]{"J", "K", "Q", "X", "Z"}; 				
	}

	public              Combo[] combos;

	public static Dictionary<int, string[]> bucketIdStringListMap;
	public static Dictionary<int, int> bucketIdLetterDrawMapCombo1;
	public static Dictionary<int, Dictionary<int,int>> comboIdBucketLetterDrawMap;
	static TileDrawScriptableObject()
	{
		bucketIdStringListMap = new Dictionary<int, string[]>();
		bucketIdStringListMap.Add(BUCKET_ID_0, GetBucket_ID_0_Letters());
		bucketIdStringListMap.Add(BUCKET_ID_1, GetBucket_ID_1_Letters());
		bucketIdStringListMap.Add(BUCKET_ID_2, GetBucket_ID_2_Letters());

		bucketIdLetterDrawMapCombo1 = new Dictionary<int, int>();
		bucketIdLetterDrawMapCombo1.Add(BUCKET_ID_0, MAX_TILE_DRAW_BUCKET_ID_0_COMBO_1);
		bucketIdLetterDrawMapCombo1.Add(BUCKET_ID_1, MAX_TILE_DRAW_BUCKET_ID_1_COMBO_1);
		bucketIdLetterDrawMapCombo1.Add(BUCKET_ID_2, MAX_TILE_DRAW_BUCKET_ID_2_COMBO_1);

		comboIdBucketLetterDrawMap = new Dictionary<int, Dictionary<int, int>>();
		// Example: comboIdBucketLetterDrawMap[0][0] gives 3, and comboIdBucketLetterDrawMap[0][2]
		// gives 2.
		comboIdBucketLetterDrawMap.Add(COMBO_ID_0, bucketIdLetterDrawMapCombo1);
	}
}
