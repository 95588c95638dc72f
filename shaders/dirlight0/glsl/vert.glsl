// xy clip-space position; zw light direction (unused without normals)
in vec4 aPosDir;
// rgb colour, already scaled and y-attenuated
in vec4 aColor;

out vec3 vColor;

void main()
{
	vColor = aColor.rgb;
	gl_Position = vec4(aPosDir.xy, 0.0, 1.0);
}
