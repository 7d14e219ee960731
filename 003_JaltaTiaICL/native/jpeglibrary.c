int JPEG_placeholder(void){return 0;}
