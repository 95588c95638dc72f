/*
 * Holds one light's settings for a LightGroup to cull and draw. Setup copies the shared position,
 * direction, colour and shadow flag, then picks the node type and its type-specific fields by
 * testing the light object's runtime class. The constructor allocates every vector and the mapping
 * once, so Setup writes into existing instances when LightGroup reuses nodes across frames.
 */
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Mathematics;

namespace aldeTor.Render
{
	/// <summary>
	/// A light entry within a LightGroup, copied from a light object.
	/// </summary>
	public class LightGroupNode
	{
		public TextureAsset shadmap;

		public uint object_id;

		public LightGroupNodeType type;

		/// <summary>
		/// Reset to false by LightGroup.SortAndCull; only Point nodes can then be set true by the
		/// camera cull test.
		/// </summary>
		public bool culled;

		/// <summary>
		/// Written by LightGroup.SortAndCull as position multiplied by the camera's view matrix.
		/// </summary>
		public Vec3 cam_pos;

		public Vec3 cam_dir;

		public Vec3 position;

		public Vec3 direction;

		public Vec3 ambient;

		public Vec3 diffuse;

		public Vec3 specular;

		public float falloff_radius;

		public float falloff;

		public float falloff_exp;

		public bool shadcast;

		public float spot_exp;

		public float spot_min_intensity;

		public bool y_attenuate;

		public aldeTor.Helpers.LinearMapping y_attenuation;


		/// <summary>
		/// (CTOR)
		/// </summary>
		public LightGroupNode()
		{
			cam_pos = new Vec3();
			cam_dir = new Vec3();
			position = new Vec3();
			direction = new Vec3();
			ambient = new Vec3();
			diffuse = new Vec3();
			specular = new Vec3();
			y_attenuation = new aldeTor.Helpers.LinearMapping();
		}


		/// <summary>
		/// Copies the light's settings into this node.
		/// </summary>
		/// <param name="light_object"></param>
		public void Setup(LightObject light_object)
		{
			// Fields that a type's branch does not assign keep the values from this node's
			// previous use.
			object_id = light_object.id;
			position.Set(light_object.position);
			direction.Set(light_object.direction);
			ambient.Set(light_object.ambient.baked_color);
			diffuse.Set(light_object.diffuse.baked_color);
			specular.Set(light_object.specular.baked_color);
			shadcast = light_object.shadcast;

			if (light_object is PointLightObject)
			{
				PointLightObject point = (PointLightObject)light_object;

				type = LightGroupNodeType.Point;
				falloff_exp = point.falloff_exp;
				falloff_radius = point.falloff_radius;
			}
			else if (light_object is AmbientLightObject)
			{
				type = LightGroupNodeType.Ambient;
			}
			else if (light_object is DirLightObject)
			{
				DirLightObject dir = (DirLightObject)light_object;

				type = LightGroupNodeType.Directional;
				y_attenuate = dir.y_attenuate;
				y_attenuation.Set(dir.y_attenuation);
			}

			// This is a separate test after the chain, so a light matching an earlier branch as
			// well as SpotLightObject ends as Spot, with the spot falloff values replacing any
			// point ones.
			if (light_object is SpotLightObject)
			{
				SpotLightObject spot = (SpotLightObject)light_object;

				type = LightGroupNodeType.Spot;
				falloff_exp = spot.falloff_exp;
				falloff_radius = spot.falloff_radius;
				spot_min_intensity = spot.spot_min_intensity;
				spot_exp = spot.spot_exp;
			}
		}
	}
}
