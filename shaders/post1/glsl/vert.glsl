// xy scale the quad to keep the game's aspect, z is brightness
uniform vec3 uAspectAndBrightness;

in vec3 aPosition;
in vec2 aTexCoord;

out vec2 vTexCoord;

void main()
{
	vTexCoord = aTexCoord;
	gl_Position = vec4(aPosition.xy * uAspectAndBrightness.xy, aPosition.z, 1.0);
}
