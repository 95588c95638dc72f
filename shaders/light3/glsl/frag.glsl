// 64x1: texel k holds the distance (over the radius) a ray at angle k * 2pi / 63 travels
uniform sampler2D uShadowMap;

in vec2 vCorner;
in vec4 vColorExp;

out vec4 oColor;

void main()
{
	float d = length(vCorner);
	float a = atan(vCorner.y, vCorner.x);
	if (a < 0.0)
		a += 6.2831853;
	float shadow = texture(uShadowMap, vec2((a / 6.2831853 * 63.0 + 0.5) / 64.0, 0.5)).r;
	float i = (d < 1.0 && d <= shadow) ? pow(1.0 - d, vColorExp.a) : 0.0;
	oColor = vec4(vColorExp.rgb * i, 1.0);
}
