uniform mat4 uModelViewProjMatrix;

in vec3 aPosition;
in vec2 aTexCoord;

out vec2 vTexCoord;

void main()
{
	vTexCoord = aTexCoord;
	gl_Position = uModelViewProjMatrix * vec4(aPosition, 1.0);
	// Draw order comes from the render list sort, so z is flattened and never clipped.
	gl_Position.z = 0.0;
}
