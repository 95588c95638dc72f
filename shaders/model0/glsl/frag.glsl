uniform sampler2D uTexture0;

in vec2 vTexCoord;

out vec4 oColor;

void main()
{
	vec4 c = texture(uTexture0, vTexCoord);
	// Drawn without blending, so see-through texels are dropped.
	if (c.a < 0.5)
		discard;
	oColor = c;
}
