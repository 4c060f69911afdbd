#!/usr/bin/env python3
"""替身：注册与更新服务器（只在本机 127.0.0.1 上应答，不是真的服务器）。

注册类请求（/user/get_checkcode、/user/register 及其它 /user/ 路径）一律拒绝，
按程序解析的格式回复 {"msg": ..., "data": Base64(UTF-8 说明)}，从不发放注册码。
更新检查 /weixin/download?filename=X 从给定目录发送文件 X，没有则 404。

用法：python3 stubs/licence_server.py [端口，默认18089] [目录，默认当前目录]
"""
import base64
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlsplit

FOLDER = '.'


class Handler(BaseHTTPRequestHandler):
    def reply(self, code, body, ctype):
        self.send_response(code)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def refuse(self, msg, text):
        data = base64.b64encode(text.encode('utf-8')).decode('ascii')
        self.reply(200, json.dumps({'msg': msg, 'data': data}).encode('utf-8'), 'application/json')

    def do_POST(self):
        path = urlsplit(self.path).path
        if path.endswith('/user/get_checkcode'):
            # 既不是 success 也不是 fail：本机没有注册码
            self.refuse('none', '本机未注册，不能激活（本地替身服务器不发放注册码）')
        elif '/user/' in path:
            self.refuse('fail', '注册被拒绝（本地替身服务器不接受注册）')
        else:
            self.reply(404, b'', 'text/plain')

    def do_GET(self):
        url = urlsplit(self.path)
        if '/user/' in url.path:
            return self.do_POST()
        if url.path.endswith('/weixin/download'):
            name = os.path.basename(parse_qs(url.query).get('filename', [''])[0])
            filename = os.path.join(FOLDER, name)
            if name and os.path.isfile(filename):
                with open(filename, 'rb') as f:
                    return self.reply(200, f.read(), 'application/octet-stream')
        self.reply(404, b'', 'text/plain')


if __name__ == '__main__':
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 18089
    FOLDER = sys.argv[2] if len(sys.argv) > 2 else '.'
    HTTPServer(('127.0.0.1', port), Handler).serve_forever()
