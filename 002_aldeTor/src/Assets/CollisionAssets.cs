/*
 * Defines collision assets; the box variant starts with an empty CollisionRect and a test2d flag,
 * and its Initialize always reports success.
 */
namespace aldeTor.Assets {
    using aldeTor.Collision;
    public class CollisionAsset : Asset {
		
		public CollisionAsset() { }
		
		
	}
	
	public class CollisionBoxAsset : CollisionAsset {
		public CollisionRect rect;
		public bool test2d;
		public CollisionBoxAsset() {
			rect = new CollisionRect();
		}
		
		public override bool Initialize() {
			return true;
		}
	}
	
}
