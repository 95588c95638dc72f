uniform mat4 uModelViewProjMatrix;

// x, y world position; z, w quad corner from -1 to 1
in vec4 aPosCorner;
// rgb colour divided by lightscale; a falloff exponent
in vec4 aColorExp;
// xy direction; z spot exponent; w minimum intensity
in vec4 aSpot;

out vec2 vCorner;
out vec4 vColorExp;
out vec4 vSpot;

void main()
{
	vCorner = aPosCorner.zw;
	vColorExp = aColorExp;
	vSpot = aSpot;
	gl_Position = uModelViewProjMatrix * vec4(aPosCorner.xy, 0.0, 1.0);
	gl_Position.z = 0.0;
}
