namespace aldeTor.Assets {
    /// <summary>
    /// Ortho camera extents for OrthoCameraObject.SetFromAsset; defaults match the camera object.
    /// </summary>
    public class OrthoCameraAsset : Asset {
        public float left;
        public float right;
        public float top;
        public float bottom;
        public float near;
        public float far;
        public bool force_int_trans;

        public OrthoCameraAsset() {
            left = -1f;
            right = 1f;
            top = 1f;
            bottom = -1f;
            near = -1f;
            far = -1000f;
        }
    }
}
