using System;
using System.Collections.Generic;

namespace aldeTor.Assets
{
	public class Asset
	{
		public static string root_path;

		public uint id;
		public string name;

		//
		//static Asset counter for making new ids
		//
		static uint next_id;

		//
		//all asset storage
		//
		static Dictionary<uint, Asset> assets_by_id;


		public Asset()
		{
			if (assets_by_id == null)
			{
				assets_by_id = new Dictionary<UInt32, Asset>();
			}

			// Ids start at 1 and only grow, so 0 never names an asset; ids are never reused after
			// Kill.
			next_id++;
			this.id = next_id;

			// Every asset registers itself on construction and stays reachable from the static
			// table until Kill.
			assets_by_id[this.id] = this;
		}

		public void Kill()
		{
			// Release runs before removal so subclasses free resources while still findable by id.
			this.Release();

			assets_by_id.Remove(id);
		}

		/// <summary>
		/// Get an asset at the given id
		/// </summary>
		/// <param name="id">Root asset instance id</param>
		/// <param name="asset">Asset where to return the asset sought after.  Will be set to null if the asset doesn't exist.</param>
		/// <returns>True if the asset was found, false if it was not.</returns>
		public static bool Find<T>(uint id, ref T asset) where T : Asset
		{
			asset = null;

			Asset assetTemp;
			// The type test makes Find fail, not throw, when the id belongs to a different asset
			// type.
			if (assets_by_id.TryGetValue(id, out assetTemp) && assetTemp is T)
			{
				asset = (T)assetTemp;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Sets the root path of assets to load including textures, xml, models, and maybe levels in the future.
		/// </summary>
		/// <param name="path">Path name.</param>
		public static void SetRootPath(string path)
		{
			Asset.root_path = path;
		}

		public virtual bool Initialize()
		{
			return true;
		}

		public virtual void Release()
		{
		}
	}
}
