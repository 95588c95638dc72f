uniform vec3 uAspectAndBrightness;
uniform sampler2D uFinal;

in vec2 vTexCoord;

out vec4 oColor;

void main()
{
	oColor = vec4(texture(uFinal, vTexCoord).rgb * uAspectAndBrightness.z, 1.0);
}
