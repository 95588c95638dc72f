// x brightness (times lightscale), y contrast, z gamma, w time
uniform vec4 uBCGT;
uniform vec4 uTint;
uniform sampler2D uDiffuse;
uniform sampler2D uLights;

in vec2 vTexCoord;

out vec4 oColor;

void main()
{
	vec3 c = texture(uDiffuse, vTexCoord).rgb * texture(uLights, vTexCoord).rgb * uBCGT.x;
	c = (c - 0.5) * uBCGT.y + 0.5;
	c = pow(clamp(c, 0.0, 1.0), vec3(1.0 / uBCGT.z));
	c = mix(c, uTint.rgb, uTint.a);
	oColor = vec4(c, 1.0);
}
