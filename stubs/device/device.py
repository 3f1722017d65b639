#!/usr/bin/env python3
"""Stand-in for a console server on 127.0.0.1, for tries and tests.
Python 3 standard library only.

Server mode (default) runs, each on its own thread:
  ADDP     UDP discovery (the device-discovery protocol): "DIGI", type u16 BE, payload length u16 BE,
           TLVs (code u8, len u8, value). Type 1 CONF_REQ (payload FF*6 or this MAC) -> type 2
           CONF_REPLY; type 5 REBOOT (payload MAC6, pwlen u8, pw) -> type 6 with RESULT 0 ok /
           1 auth failed, MSG, MAC. Replies go to the requester's address.
  console  one TCP listener per serial port (port n on CONSOLE_BASE+n): prompts "Login :" then
           "Password :", answers "Login incorrect" on a wrong pair, else echoes each line back with
           CR LF and a prompt. With --no-login the prompt comes at once and lines are echoed.
  http     web interface: GET / is a page naming the device; POST (multipart or raw body) is a
           firmware upload, answered with the number of bytes received.
It prints one line "ready addp=HOST:PORT http=HOST:PORT console=P1,P2,..." on stdout, then ends
when its parent process ends, or after --max-seconds.

Command-loop mode (--command-loop): the port power command set on stdin/stdout, as an sshd
ForceCommand runs it ("ForceCommand /usr/bin/python3 .../device.py --command-loop --state FILE"):
  "Status 0"  -> "Status | ON OFF ..." (one state per port, port 1 first)
  "Off 0 n"   -> port n off, then the status line;  "On 0 n" -> port n on, then the status line
  "exit"/"quit" or end of input ends it. Unknown input -> "Unknown command".

Arguments (defaults in brackets):
  --mac MAC               device MAC, 00:40:9D:00:00:01 or 00-40-9D-00-00-01 [00:40:9D:00:00:01]
  --name NAME             device name [VTS-STUB]
  --model NAME            hardware name (ADDP 0x0D) [PortServer TS 4]
  --firmware TEXT         firmware version (ADDP 0x08) [82000747_K]
  --ports N               serial port count [4]
  --password PW           device password for ADDP reboot [dbps]
  --ip, --mask, --gateway addresses reported by ADDP [the --bind address, 255.255.255.0, 0.0.0.0]
  --hwtype N, --dhcp N, --realport N   ADDP values [0, 0, 771]
  --bind ADDR             address of the TCP and HTTP listeners [127.0.0.1]
  --addp-bind ADDR        address of the ADDP socket [the --bind address]
  --addp-port P           ADDP UDP port [2362]
  --console-base P        console port n listens on P+n [2100]
  --http-port P           web interface port [8080]
                          (for each port: 0 = a free port, -1 = off)
  --login ID, --login-password PW      console port login [root, dbps]
  --no-login [N,N,...]    no login on these console ports (all when no list is given)
  --max-seconds S         end after S seconds at most [3600]
  --log FILE              append one line per event (requests, logins, uploads, commands) ["-" = stdout]
  --command-loop          command-loop mode (see above); --state FILE keeps the port states
                          between runs (each ssh session is a new process)
"""
import argparse
import http.server
import os
import re
import socket
import socketserver
import sys
import threading
import time

MAGIC = b"DIGI"
log_lock = threading.Lock()
log_file = None


def log(text):
	if log_file is None:
		return
	with log_lock:
		out = sys.stdout if log_file == "-" else open(log_file, "a")
		out.write(text + "\n")
		out.flush()
		if out is not sys.stdout:
			out.close()


def tlv(code, value):
	if isinstance(value, str):
		value = value.encode("utf-8")
	return bytes([code, len(value)]) + value


def ip4(text):
	return socket.inet_aton(text)


def addp_reply(args, mac, data):
	if len(data) < 8 or data[:4] != MAGIC:
		return None
	kind = int.from_bytes(data[4:6], "big")
	payload = data[8:8 + int.from_bytes(data[6:8], "big")]
	if kind == 1 and payload[:6] in (b"\xff" * 6, mac):
		log("addp conf-request")
		body = (tlv(0x01, mac) + tlv(0x02, ip4(args.ip)) + tlv(0x03, ip4(args.mask))
			+ tlv(0x04, args.name) + tlv(0x08, args.firmware) + tlv(0x0D, args.model)
			+ tlv(0x0B, ip4(args.gateway)) + tlv(0x06, bytes([args.hwtype]))
			+ tlv(0x10, bytes([args.dhcp])) + tlv(0x0E, args.realport.to_bytes(4, "big"))
			+ tlv(0x12, bytes([args.ports])))
		return MAGIC + (2).to_bytes(2, "big") + len(body).to_bytes(2, "big") + body
	if kind == 5 and len(payload) >= 7 and payload[:6] == mac:
		pw = payload[7:7 + payload[6]].decode("utf-8", "replace")
		ok = (pw == args.password)
		log("addp reboot " + ("ok" if ok else "auth-failed"))
		body = (tlv(0x0A, bytes([0 if ok else 1]))
			+ tlv(0x09, "Operation Successful" if ok else "Authentication failed") + tlv(0x01, mac))
		return MAGIC + (6).to_bytes(2, "big") + len(body).to_bytes(2, "big") + body
	return None


def addp_loop(sock, args, mac):
	while True:
		data, peer = sock.recvfrom(2048)
		reply = addp_reply(args, mac, data)
		if reply is not None:
			sock.sendto(reply, peer)


class Console(socketserver.BaseRequestHandler):
	"""One serial port's TCP session; server.port_no, server.args, server.login set by main."""

	def lines(self):
		"""Yields text lines ended by CR, LF, CR LF or CR NUL; telnet IAC sequences and
		subnegotiations are dropped."""
		line = bytearray()
		last = 0
		while True:
			data = self.request.recv(4096)
			if not data:
				return
			i = 0
			while i < len(data):
				b = data[i]
				if b == 255 and i + 1 < len(data):
					if data[i + 1] == 250:  # IAC SB ... IAC SE (e.g. the client's window size)
						end = data.find(b"\xff\xf0", i)
						i = end + 2 if end >= 0 else len(data)
					else:
						i += 3 if 251 <= data[i + 1] <= 254 else 2
					continue
				if b in (10, 0) and last == 13:
					last = 0
				elif b in (10, 13):
					last = b
					yield line.decode("utf-8", "replace")
					line = bytearray()
				else:
					last = b
					line.append(b)
				i += 1

	def send(self, text):
		self.request.sendall(text.encode("utf-8"))

	def handle(self):
		args = self.server.args
		prompt = "[%s:%d]$ " % (args.name, self.server.port_no)
		lines = self.lines()
		try:
			while self.server.login:
				self.send("Login :")
				user = next(lines)
				self.send("\r\nPassword :")
				pw = next(lines)
				if user == args.login and pw == args.login_password:
					log("console %d login ok" % self.server.port_no)
					self.send("\r\n")
					break
				log("console %d login incorrect" % self.server.port_no)
				self.send("\r\nLogin incorrect\r\n")
			self.send(prompt)
			for line in lines:
				log("console %d line %s" % (self.server.port_no, line))
				self.send(line + "\r\n" + prompt)
		except (StopIteration, OSError):
			pass


class Web(http.server.BaseHTTPRequestHandler):
	"""Web interface; server.args set by main."""

	def answer(self, kind, text):
		body = text.encode("utf-8")
		self.send_response(200)
		self.send_header("Content-Type", kind + "; charset=utf-8")
		self.send_header("Content-Length", str(len(body)))
		self.end_headers()
		self.wfile.write(body)

	def do_GET(self):
		a = self.server.args
		self.answer("text/html", "<html><head><title>%s</title></head><body><h1>%s</h1>"
			"<p>%s, MAC %s, firmware %s, %d ports</p>"
			"<form method=\"post\" action=\"/upload\" enctype=\"multipart/form-data\">"
			"<input type=\"file\" name=\"firmware\"><input type=\"submit\" value=\"Upload\"></form>"
			"</body></html>" % (a.name, a.name, a.model, a.mac, a.firmware, a.ports))

	def body(self):
		if self.headers.get("Transfer-Encoding", "").lower() == "chunked":
			data = b""
			while True:
				size = int(self.rfile.readline().split(b";")[0].strip() or b"0", 16)
				if size == 0:
					self.rfile.readline()
					return data
				data += self.rfile.read(size)
				self.rfile.readline()
		return self.rfile.read(int(self.headers.get("Content-Length", "0")))

	def do_POST(self):
		data = self.body()
		size = len(data)
		m = re.search(r'boundary="?([^";]+)"?', self.headers.get("Content-Type", ""))
		if m:
			for part in data.split(b"--" + m.group(1).encode()):
				head, _, content = part.partition(b"\r\n\r\n")
				if b"filename=" in head:
					size = len(content[:-2] if content.endswith(b"\r\n") else content)
					break
		log("firmware %d bytes" % size)
		self.answer("text/plain", "Firmware upload received: %d bytes\r\n" % size)

	def log_message(self, fmt, *a):
		log("http " + (fmt % a))


def serve(server):
	threading.Thread(target=server.serve_forever, daemon=True).start()
	return server.server_address[1]


class TCPServer(socketserver.ThreadingTCPServer):
	allow_reuse_address = True
	daemon_threads = True


class HTTPServer(http.server.ThreadingHTTPServer):
	allow_reuse_address = True
	daemon_threads = True


def command_loop(args):
	states = ["ON"] * args.ports
	if args.state and os.path.exists(args.state):
		saved = open(args.state).read().split()
		states[:len(saved)] = saved[:args.ports]
	for raw in sys.stdin:
		words = raw.split()
		if not words:
			continue
		log("command " + " ".join(words))
		cmd = words[0].lower()
		if cmd in ("exit", "quit"):
			break
		if cmd == "status":
			pass
		elif cmd in ("on", "off") and len(words) == 3 and words[2].isdigit() and 1 <= int(words[2]) <= args.ports:
			states[int(words[2]) - 1] = cmd.upper()
			if args.state:
				with open(args.state, "w") as f:
					f.write(" ".join(states) + "\n")
		elif cmd in ("on", "off"):
			sys.stdout.write("Invalid port\r\n")
			sys.stdout.flush()
			continue
		else:
			sys.stdout.write("Unknown command\r\n")
			sys.stdout.flush()
			continue
		sys.stdout.write("Status | " + " ".join(states) + "\r\n")
		sys.stdout.flush()


def main():
	p = argparse.ArgumentParser(description="console server stand-in (see the file header)")
	p.add_argument("--mac", default="00:40:9D:00:00:01")
	p.add_argument("--name", default="VTS-STUB")
	p.add_argument("--model", default="PortServer TS 4")
	p.add_argument("--firmware", default="82000747_K")
	p.add_argument("--ports", type=int, default=4)
	p.add_argument("--password", default="dbps")
	p.add_argument("--ip")
	p.add_argument("--mask", default="255.255.255.0")
	p.add_argument("--gateway", default="0.0.0.0")
	p.add_argument("--hwtype", type=int, default=0)
	p.add_argument("--dhcp", type=int, default=0)
	p.add_argument("--realport", type=int, default=771)
	p.add_argument("--bind", default="127.0.0.1")
	p.add_argument("--addp-bind")
	p.add_argument("--addp-port", type=int, default=2362)
	p.add_argument("--console-base", type=int, default=2100)
	p.add_argument("--http-port", type=int, default=8080)
	p.add_argument("--login", default="root")
	p.add_argument("--login-password", default="dbps")
	p.add_argument("--no-login", nargs="?", const="all")
	p.add_argument("--max-seconds", type=float, default=3600)
	p.add_argument("--log")
	p.add_argument("--command-loop", action="store_true")
	p.add_argument("--state")
	args = p.parse_args()
	global log_file
	log_file = args.log
	if args.command_loop:
		command_loop(args)
		return
	args.ip = args.ip or args.bind
	mac = bytes(int(x, 16) for x in re.split("[-:]", args.mac))
	no_login = set()
	if args.no_login == "all":
		no_login = set(range(1, args.ports + 1))
	elif args.no_login:
		no_login = set(int(x) for x in args.no_login.split(","))

	ready = []
	if args.addp_port >= 0:
		sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
		sock.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
		sock.bind((args.addp_bind or args.bind, args.addp_port))
		threading.Thread(target=addp_loop, args=(sock, args, mac), daemon=True).start()
		ready.append("addp=%s:%d" % sock.getsockname())
	if args.http_port >= 0:
		web = HTTPServer((args.bind, args.http_port), Web)
		web.args = args
		ready.append("http=%s:%d" % (args.bind, serve(web)))
	if args.console_base >= 0:
		ports = []
		for n in range(1, args.ports + 1):
			server = TCPServer((args.bind, args.console_base + n if args.console_base else 0), Console)
			server.args, server.port_no, server.login = args, n, n not in no_login
			ports.append(str(serve(server)))
		ready.append("console=" + ",".join(ports))
	print("ready " + " ".join(ready), flush=True)

	parent = os.getppid()
	end = time.time() + args.max_seconds
	while os.getppid() == parent and time.time() < end:
		time.sleep(0.5)
	os._exit(0)


if __name__ == "__main__":
	main()
