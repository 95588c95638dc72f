in vec2 vCorner;
in vec4 vColorExp;
in vec4 vSpot;

out vec4 oColor;

void main()
{
	float d = length(vCorner);
	float i = d < 1.0 ? pow(1.0 - d, vColorExp.a) : 0.0;
	float s = max(vSpot.w, pow(max(dot(vCorner / d, vSpot.xy), 0.0), vSpot.z));
	oColor = vec4(vColorExp.rgb * i * s, 1.0);
}
