in vec2 vCorner;
in vec4 vColorExp;

out vec4 oColor;

void main()
{
	float d = length(vCorner);
	float i = d < 1.0 ? pow(1.0 - d, vColorExp.a) : 0.0;
	oColor = vec4(vColorExp.rgb * i, 1.0);
}
